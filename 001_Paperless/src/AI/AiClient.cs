/*
 * Sends prompts and images to a remote AI endpoint and returns one answer per prompt.
 * AskQuestionsToAiAsync checks the CanUseAi gate, then gathers the shared images. It runs each
 * prompt through the caller's process delegate, which yields the final prompt text, that prompt's
 * own images and the captions of any empty target fields. A processing error or any empty target
 * stops the whole batch before a request is sent, and the result is then a single error
 * discussion. Otherwise each prompt is posted in parallel by ProcessDiscussionAsync, using the
 * Credentials and CompanyId set on the shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obberio.Models;
using Obberio.Properties;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Serialization;
using UIUtilities.Ai;

namespace Obberio.AI
{
    public class AiClient
    {
        private static AiClient _instance;

        /// <summary>
        /// Creates one shared instance on first access; callers set CanUseAi, Credentials and
        /// CompanyId on it.
        /// </summary>
        public static AiClient Instance => _instance ?? (_instance = new AiClient());

        public Func<bool> CanUseAi { get; set; }

        public IRefreshableCredentials Credentials { get; set; }

        public string CompanyId { get; set; }

        public async Task<AiDiscussion[]> AskQuestionsToAiAsync(Func<(IEnumerable<byte[]> imagesBytes, string error)> getImagesData, IEnumerable<PromptAndDisplayQuestion> prompts, ProcessAiPromptDelegate process, bool addValidation = false, string rowId = null)
        {
            // A false gate yields null rather than an error entry, so callers must handle a null
            // array.
            if (!CanUseAi.Execute())
            {
                return null;
            }
            var (imagesBytes, getImagesDataError) = getImagesData.Execute();
            // Only a null image set that comes with a non-empty error aborts here; a null set with
            // no error goes on and is replaced by an empty array when the requests are built.
            if (imagesBytes == null && !getImagesDataError.IsNullOrEmpty())
            {
                return new[] { Error(getImagesDataError) };
            }
            var discussions = new List<AiDiscussion>();
            var captionsOfTargetsWithoutData = new List<string>();
            var imagesPerPrompt = new List<IEnumerable<byte[]>>();
            foreach (var promptPair in prompts)
            {
                var processingResult = process.Execute(promptPair.Prompt, rowId);
                if (processingResult.HasError)
                {
                    return new[] { Error(processingResult.Error) };
                }
                discussions.Add(new AiDiscussion()
                {
                    Prompt = processingResult.ProcessedPrompt,
                    DisplayQuestion = promptPair.DisplayQuestion ?? promptPair.Prompt
                });
                // This list grows in step with discussions, so the index in the Select below pairs
                // each discussion with its own extracted images.
                imagesPerPrompt.Add(processingResult.ExtractedImages);
                captionsOfTargetsWithoutData.AddRange(processingResult.CaptionsOfTargetsWithoutData);
            }

            // Missing targets are gathered across all prompts so one message lists them all; for
            // example, prompts missing fields A and B give the header line followed by "• A" and
            // "• B".
            if (captionsOfTargetsWithoutData.Count > 0)
            {
                var error = new StringBuilder();
                error.AppendLine(Resources.TargetFieldsEmptyCannotTrigger);
                foreach (var caption in captionsOfTargetsWithoutData)
                {
                    error.AppendLine("• " + caption);
                }

                return new[] { Error(error.ToString()) };
            }
            
            // Task.WhenAll keeps input order, so result i answers prompt i.
            return await Task.WhenAll(discussions
                .Select((discussion, index) => ProcessDiscussionAsync(imagesBytes ?? Array.Empty<byte[]>(), imagesPerPrompt[index], discussion, addValidation)))
                .ConfigureAwait(false);
        }

        private async Task<AiDiscussion> ProcessDiscussionAsync(IEnumerable<byte[]> globalImages, IEnumerable<byte[]> promptImages, AiDiscussion discussion, bool addValidation)
        {
            var response = new
            {
                images = globalImages.Union(promptImages).ToArray(),
                discussions = new[] { discussion },
                CompanyId,
                addValidation
            };

            var jsonSerialized = PeakSerializer.Serialize(response);

            try
            {
                var responseBody = await PeakHttpClient.Global.PostAsync(
                    PeakConstants.WebSiteUri.AskQuestionsToAi,
                    Credentials,
                    jsonSerialized,
                    CancellationToken.None).ConfigureAwait(false);
                // Only the first discussion of the reply is kept; an empty list gives null.
                return PeakSerializer.GetValue<List<AiDiscussion>>("discussions", responseBody).FirstOrDefault();
            }
            catch (Exception)
            {
                // Any failure, network or parsing, becomes an error discussion, so one bad prompt
                // does not fault the Task.WhenAll over the others.
                return Error(Resources.AIUnableToAnswer);
            }
        }

        /// <summary>
        /// Builds a failed answer: generic prompt text, the message in Response, and HasError set.
        /// </summary>
        public AiDiscussion Error(string response)
        {
            return new AiDiscussion()
            {
                Prompt = Resources.UnableToAnswer,
                Response = response,
                HasError = true
            };
        }
    }
}
