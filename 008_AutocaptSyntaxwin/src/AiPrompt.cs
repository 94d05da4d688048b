/*
 * Recognises an AI-prompt keyword at the start of a command and reads the prompts from the note
 * that comes with it. Parse uses up one or two keyword words, then FillFromNote scans the note.
 * The first line must be an instructions delimiter, the lines up to a displayed-questions
 * delimiter form the prompt section, and the lines after it form the display-question section.
 * Both sections are split on "&&" and paired by position into PromptAndDisplayQuestion entries, up
 * to a maximum the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;

namespace Obberio.Nest
{
    public class AiPrompt
    {
        public static class Constants
        {
            public const string PromptSeparator = "&&";
        }

        /// <summary>
        /// Stays null when the note is empty, lacks the leading delimiter or has nothing after it,
        /// so HasInstructions is false in those cases.
        /// </summary>
        public List<PromptAndDisplayQuestion> AiPrompts { get; private set; }

        public bool HasInstructions => AiPrompts != null && AiPrompts.Count > 0;

        public bool HasTooManyInstructions { get; private set; }

        public bool StartsWithAnInstructionsDelimiter { get; private set; }

        private void FillFromNote(string note, int maxNumberOfPrompts)
        {
            if(note.IsNullOrEmpty())
            {
                return;
            }

            // Both CRLF and LF line endings are accepted; the opening delimiter is tested on the
            // trimmed first line, while the later delimiter check sees each line untrimmed.
            var lines = note.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if(lines.Length == 0)
            {
                return;
            }

            var promptsAndDisplayQuestionsSectionDelimiter =
                Is.InstructionsSectionDelimiter(lines[0].Trim());
            StartsWithAnInstructionsDelimiter = promptsAndDisplayQuestionsSectionDelimiter;

            if(!promptsAndDisplayQuestionsSectionDelimiter)
            {
                return;
            }

            if(lines.Length <= 1)
            {
                return;
            }

            var promptSectionLines = new List<string>();
            var displayQuestionSectionLines = new List<string>();
            var processingPromptSection = true;
            // Every line after the first displayed-questions delimiter goes to the display
            // section, and any further delimiter lines are dropped.
            foreach(var line in lines.Skip(1))
            {
                if(Is.DisplayedQuestionsSectionDelimiter(line))
                {
                    processingPromptSection = false;
                    continue;
                }

                if(processingPromptSection)
                {
                    promptSectionLines.Add(line);
                }
                else
                {
                    displayQuestionSectionLines.Add(line);
                }
            }

            // Joining with newlines before splitting lets one prompt span several lines, since
            // only "&&" separates entries.
            var promptSection = string.Join("\n", promptSectionLines).Trim();
            var displayQuestionSection = string.Join("\n", displayQuestionSectionLines).Trim();
            var prompts = promptSection.Split(new[] { Constants.PromptSeparator }, StringSplitOptions.RemoveEmptyEntries)
                                   .Select(entry => entry.Trim())
                                   .Where(entry => entry.Length > 0);
            var displayQuestions = displayQuestionSection.IsNullOrEmpty()
                                       ? Array.Empty<string>()
                                       : displayQuestionSection.Split(new[] { Constants.PromptSeparator }, StringSplitOptions.RemoveEmptyEntries)
                                           .Select(q => q.Trim())
                                           .Where(q => q.Length > 0)
                                           .ToArray();
            AiPrompts = new List<PromptAndDisplayQuestion>();
            var displayIndex = 0;
            foreach(var prompt in prompts)
            {
                // The flag is set only when a prompt beyond the limit exists: with a limit of 2
                // and "a && b && c", a and b are kept and c sets HasTooManyInstructions.
                if(AiPrompts.Count >= maxNumberOfPrompts)
                {
                    HasTooManyInstructions = true;
                    return;
                }

                // Display questions pair with prompts by index; a prompt without one shows its own
                // text, and any surplus display questions are ignored.
                var display = displayIndex < displayQuestions.Length ? displayQuestions[displayIndex] : prompt;
                AiPrompts.Add(new PromptAndDisplayQuestion(prompt, display));
                displayIndex++;
            }
        }

        public static Result<AiPrompt> Parse(string[] words, string note, int maxNumberOfPrompts)
        {
            if(words == null || words.Length == 0)
            {
                return null;
            }

            int wordsUsed;
            if(Is.AiPrompt(words[0]))
            {
                wordsUsed = 1;
            }
            else if(words.Length > 1 && Is.AiPrompt(words[0] + words[1]))
            {
                wordsUsed = 2;
            }
            else
            {
                return null;
            }

            var returnValue = new AiPrompt();
            returnValue.FillFromNote(note, maxNumberOfPrompts);
            // The leftover is every word after the keyword; the note is read independently of the
            // words.
            return Result.Package(returnValue, words.Skip(wordsUsed));
        }
    }
}
