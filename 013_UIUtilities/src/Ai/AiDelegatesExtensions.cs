using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obberio.Models;

namespace UIUtilities.Ai
{
    /// <summary>
    /// Extension methods for ai execution lambda
    /// </summary>
    public static class AiDelegatesExtensions
    {
        /// <summary>
        /// Method to execute the ask ai lambda
        /// </summary>
        /// <param name="askAiDelegate">Lambda methods</param>
        public static Task<AiDiscussion[]> Execute(
            this AskAiDelegate askAiDelegate, Func<(IEnumerable<byte[]>, string)> getImagesData,
            IEnumerable<PromptAndDisplayQuestion> prompts, 
            ProcessAiPromptDelegate process,
            bool addValidation = false, 
            string rowId = null)
        {
            // A null delegate yields a null Task, not a completed one. Awaiting the result then
            // throws NullReferenceException, so callers must check for null first.
            if (askAiDelegate == null)
            {
                return null;
            }

            return askAiDelegate.Invoke(getImagesData, prompts, process, addValidation, rowId);
        }
        
        /// <summary>
        /// Method to execute the process ai response lambda
        /// </summary>
        /// <param name="processDelegate">Delegate method</param>
        /// <param name="prompt">ai prompt</param>
        public static ProcessedAiResponse Execute(
            this ProcessAiPromptDelegate processDelegate, string prompt, string rowId)
        {
            // With no processor attached this returns null, so callers must treat a null response
            // as "nothing processed".
            if (processDelegate == null)
            {
                return null;
            }

            return processDelegate.Invoke(prompt, rowId);
        }
    }
}
