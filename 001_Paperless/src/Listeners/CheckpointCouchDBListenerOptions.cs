/*
 * Options for the checkpointing listener, with a default Limit of 50.
 */
namespace Obberio.Listeners
{
    public record CheckpointCouchDBListenerOptions : CouchDBListenerOptions
    {
        public override int Limit { get; init; } = 50;

        public string CheckpointId { get; init; }

        public bool FromZero { get; init; }

        public override bool ExecuteEventOnThread { get; init; }
    }
}
