/*
 * Parses an "updated by <list id> [with <target>]" clause into a ListIdUpdate that holds the list
 * ID and the optional target. It is returned with the words that follow the clause; any other
 * shape gives null.
 */
using System.Linq;

namespace Obberio.Nest
{
    public class ListIdUpdate
    {
        public string ListId { get; set; }
        public string Target { get; set; }
        public static Result<ListIdUpdate> Parse(string[] keywords)
        {
            if (keywords.Length < 3)
            {
                return null;
            }

            if (Is.Updated(keywords[0]))
            {
                if (Is.By(keywords[1]))
                {
                    var targetIndex = -1;
                    var idComponentCount = 0;
                    // Walks the ID words. Set, Red or Must end the clause with no target, while a
                    // With word ends the ID and records its position in the full array as
                    // targetIndex.
                    foreach (var word in keywords.Skip(2))
                    {
                        if (Is.Set(word) || Is.Red(word))
                        {
                            break;
                        }

                        if (Is.Must(word))
                        {
                            break;
                        }

                        if (Is.With(word))
                        {
                            targetIndex = idComponentCount + 2;
                            break;
                        }

                        idComponentCount++;
                    }

                    var cell = new ListIdUpdate();
                    cell.ListId = string.Join(" ", keywords.Skip(2)
                                                               .Take(idComponentCount));
                    // targetIndex stays -1 when there is no With and is at least 2 when there is
                    // one, so this test only tells those two cases apart.
                    if (targetIndex > 0)
                    {
                        var target = keywords.Skip(targetIndex + 1)
                                                          .TakeWhile(w => !Is.Set(w) && !Is.Red(w) && !Is.Must(w))
                                                          .ToArray();
                        // Adds the target words and the With word itself so that the skip below
                        // lands after the whole clause. For
                        // ["updated","by","Orders","with","Status","set"], ListId is "Orders",
                        // Target is "Status", the count becomes 3 and ["set"] remains.
                        idComponentCount += target.Length + 1;
                        cell.Target = string.Join(" ", target);
                    }
                    return Result.Package(cell, keywords.Skip(2 + idComponentCount));
                }
            }

            return null;
        }
    }
}
