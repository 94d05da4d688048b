/*
 * Queues deferred actions in two static lists, one for Parser and one for TemplateModel. Add
 * appends to the matching list, Execute runs that list's actions in the order added and then
 * empties it, and Clear empties both lists without running anything.
 */
using Obberio.Models;

namespace Obberio.Nest;

internal static class PostOP
{
    static PostOP()
    {
        ParserOps = new System.Collections.Generic.List<System.Action<Parser>>();
        ModelOps = new System.Collections.Generic.List<System.Action<TemplateModel>>();
    }

    private static System.Collections.Generic.List<System.Action<Parser>> ParserOps { get; set; }

    private static System.Collections.Generic.List<System.Action<TemplateModel>> ModelOps { get; set; }

    public static void Add(System.Action<Parser> op)
    {
        ParserOps.Add(op);
    }

    public static void Add(System.Action<TemplateModel> op)
    {
        ModelOps.Add(op);
    }

    public static void Execute(Parser parser)
    {
        foreach (var action in ParserOps)
        {
            // Null entries are skipped rather than throwing.
            action?.Invoke(parser);
        }

        // If an action throws, this line is not reached, so every action in the list stays queued,
        // including the ones already run.
        ParserOps.Clear();
    }

    public static void Execute(TemplateModel model)
    {
        foreach (var action in ModelOps)
        {
            action?.Invoke(model);
        }

        ModelOps.Clear();
    }


    internal static void Clear()
    {
        ParserOps.Clear();
        ModelOps.Clear();
    }
}
