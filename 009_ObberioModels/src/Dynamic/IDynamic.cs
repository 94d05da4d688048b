namespace Obberio.Models.Dynamic
{
    public interface IDynamic
    {
    }
}
