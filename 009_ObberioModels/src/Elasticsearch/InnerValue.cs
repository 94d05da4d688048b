/*
 * Wraps a single value so that it is written as an object with one Value property.
 */
namespace Obberio.Models.Elasticsearch
{
  public class InnerValue<T>
  {
    public T Value { get; set; }
  }
}
