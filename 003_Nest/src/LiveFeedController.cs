/*
 * Polls a spreadsheet template, read from a local file or from cloud storage, and re-renders a
 * live form view whenever the template's content changes. A one-second timer and the start methods
 * both run QueryAsync, and a one-slot semaphore lets only one run at a time. Each run reads the
 * bytes, extracts lines, lexicon and comments, and compares them with the last accepted snapshot.
 * On a change, or after a failed run, it builds a new template and passes it through the
 * duplicate-caption check and then the ignored-rules check. Only then is a form created and
 * rendered on the UI thread through Render, which swaps the child view and keeps the scroll
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using DatabaseHelper.Models;
using FeatureFlags;
using LibVLCSharp.Shared;
using Dropbox.Api;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.Logger;
using UIUtilities;
using UIUtilities.Editors;
using UIUtilities.ModalManagement;
using Obberio.Models;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering;
using IResponder = UIUtilities.IResponder;

namespace Obberio.Nest
{
    /// <summary>
    /// Acts as its own view container: the current LiveFeedView is the only child it adds, and its
    /// renderer events are relayed through the public events below.
    /// </summary>
    public class LiveFeedController : Grid, IDisposable
    {
        public event Action TemplateChanged;
        /// <summary>
        /// Exposes the controller itself as the Grid to host; the new modifier hides any inherited
        /// member of the same name.
        /// </summary>
        public new Grid View
        {
            get
            {
                return this;
            }
        }

        private ICloudFileStorage CloudFileStorage { get; set; }
        private User User { get; set; }
        private IEqualizedListProvider EqualizedListProvider { get; set; }

        // We cache the tsv and lexicon and always compare them
        // because ExcelReader.GetLoadingTime() only has a precision of one second.
        private string LastRenderedTemplateTSV { get; set; }
        private Obberio.Models.Document.Lexicon LastLexicon { get; set; }
        /// <summary>
        /// Starts empty so the first comment-count comparison works before anything is rendered; it
        /// is replaced by the reader's comments each time a template is accepted.
        /// </summary>
        private List<ExcelReader.Comment> LastComments { get; set; } = new List<ExcelReader.Comment>();

        /// <summary>
        /// Calls QueryAsync(false) every 1000 ms; QueryAsync restarts it at the start of each run,
        /// and the warning checks stop it while a confirmation is shown.
        /// </summary>
        private PeakTimer Timer { get; set; }
        public LiveFeedView CurrentRender { get; private set; }
        public bool HasSuccessfullyRendered { get; set; }
        public bool TemplateIsFromLocalFile { get; set; }
        /// <summary>
        /// When true, the next query rebuilds the template even if nothing changed, so a failed run
        /// is retried on the following tick; it is cleared only when a run gets through its try
        /// block.
        /// </summary>
        public bool QueryMetAnExceptionDuringLastExecution { get; set; }
        public TemplateModel Template { get; private set; }
        public MemoryAttachmentManager MemoryAttachmentManager { get; private set; }
        public MemoryAutoincrementManager MemoryAutoincrementManager { get; private set; }
        public string FullPathAsId { get; set; }
        public IExceptionHandler ExceptionHandler { get; set; }
        public IConfirmationHandler ConfirmationHandler { get; set; }
        private bool IsDisposed { get; set; }
        private Exception LastThrownException { get; set; }

        /// <summary>
        /// Trimmed, lower-cased captions that occur more than once among fields and table columns
        /// of the current template; each duplicate check rebuilds the list.
        /// </summary>
        public List<string> DuplicatedTargetCaptions { get; } = new List<string>();

        public event Action Refreshed;
        public event Action OnTemplateRenderingException;
        public event Action<string> Queried;
        public event Action<string> HandleRendererErrors;
        public event Action<string, string, string> ValueChangedCrashed; // value, linkerCaption, sourceCaption
        public event Action<string, string> InvalidImageName; // imageName, columnName
        public event Action FeatureUnavailableAtImportation;
        public event Func<string, TemplateModel> ParseTemplateOnWeb;

        /// <summary>
        /// Allows one QueryAsync at a time: forced runs wait for it, while timer ticks skip their
        /// turn if it is taken.
        /// </summary>
        readonly SemaphoreSlim _queryGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Creates the timer and memory managers, then renders an empty form named defaultName so a
        /// view exists before any template is loaded; the user's DatabaseId is read here for the
        /// attachment manager.
        /// </summary>
        public LiveFeedController(ICloudFileStorage cloudFileStorage, string defaultName, User user, IEqualizedListProvider equalizedListProvider, LibVLC libVlc, Predicate<string> tryLoadAttachment)
        {
            var formModel = new FormModel
            {
                Name = defaultName,
                FormDate = DateTime.Now,
            };

            QueryMetAnExceptionDuringLastExecution = false;
            CloudFileStorage = cloudFileStorage;
            User = user;
            EqualizedListProvider = equalizedListProvider;
            TemplateIsFromLocalFile = false;

            Timer = new PeakTimer(1000, () => QueryAsync(false), true);
            MemoryAttachmentManager = new MemoryAttachmentManager(CloudFileStorage, user.DatabaseId, libVlc, tryLoadAttachment);
            MemoryAutoincrementManager = new MemoryAutoincrementManager();
            // Renders the placeholder form so CurrentRender is set before callers use it.
            Render(formModel, string.Empty, true);
        }

        public async Task StartFeedAsync()
        {
            await StartFeedAsync(FullPathAsId).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores the template path and runs a forced query, which waits for any running query
        /// instead of skipping it; that query also starts the timer, so polling continues
        /// afterwards.
        /// </summary>
        public async Task StartFeedAsync(string fullPathAsId)
        {
            FullPathAsId = fullPathAsId;

            await QueryAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Only stops the timer; a query already in progress still completes and may start the
        /// timer again.
        /// </summary>
        public void StopFeed()
        {
            Timer.Stop();
        }

        /// <summary>
        /// Replaces the current view with a new LiveFeedView built from model and carries over the
        /// previous vertical scroll offset. Does nothing after Dispose. If useErrorHandler is
        /// false, or ExceptionHandler does not handle the exception, the exception propagates;
        /// otherwise HasSuccessfullyRendered becomes false.
        /// </summary>
        private void Render(FormModel model, string defaultVideosFolderPath, bool useErrorHandler)
        {
            if (IsDisposed)
            {
                return;
            }

            var previousRender = CurrentRender;
            var verticalOffset = 0d;

            if (previousRender != null)
            {
                // Clears focus before removing the old view, so no editor of the removed view
                // remains the responder.
                FirstResponder.Current = null;
                verticalOffset = previousRender.ContentVerticalOffset;
                Children.Remove(previousRender);
                CurrentRender = null;
            }

            try
            {
                MemoryAttachmentManager.DefaultVideosFolderPath = defaultVideosFolderPath;
                CurrentRender = new LiveFeedView(model, User, EqualizedListProvider, MemoryAttachmentManager, MemoryAutoincrementManager, true, true);

                // Limit taps are declined with false every time and reported as a feature that is
                // unavailable.
                CurrentRender.LimitItemTapped += (target, limitCallback, limitAction, text) =>
                {
                    limitCallback(false);
                    FeatureUnavailableAtImportation?.Invoke();
                };

                CurrentRender.HandleRendererErrors += message =>
                {
                    HandleRendererErrors?.Invoke(message);
                };

                CurrentRender.LinkerValueChangedCrashed += (linker, value, sourceCaption) =>
                {
                    // Turns the linker's target into its caption in the current template before
                    // relaying, in the order value, target caption, source caption.
                    ValueChangedCrashed?.Invoke(value, Template.VisualElements.CaptionOf(linker.GetTarget()), sourceCaption);
                };

                CurrentRender.LinkerInvalidImageName += (imageName, columnName) =>
                {
                    InvalidImageName?.Invoke(imageName, columnName);
                };

                // Skips the reason modal and shows the plain yes/no confirmation every time.
                CurrentRender.AskForDeleteRowConfirmation += (reasonModalCallback, displaySimpleYesNoModal) =>
                {
                    displaySimpleYesNoModal();
                };

                // Restores the previous scroll position, which stays 0 when there was no previous
                // view.
                CurrentRender.ScrollToVerticalOffset(verticalOffset);
                Children.Add(CurrentRender);
                Refreshed?.Invoke();
                HasSuccessfullyRendered = true;
            }
            catch (Exception e)
            {
                if (!useErrorHandler)
                {
                    throw;
                }

                if (!ExceptionHandler.TryHandle(e))
                {
                    throw;
                }

                HasSuccessfullyRendered = false;
            }
        }

        /// <summary>
        /// Loads the template bytes, compares them with the last accepted snapshot and rebuilds and
        /// re-renders when needed. A forced run waits for the gate and passes forceRun on as the
        /// duplicate-caption confirmation flag; a timer tick returns at once if another query holds
        /// the gate. Exceptions are filtered, logged once per distinct error and passed to
        /// ExceptionHandler.
        /// </summary>
        private async Task QueryAsync(bool forceRun)
        {
            if (IsDisposed)
            {
                return;
            }

            if (forceRun)
            {
                await _queryGate.WaitAsync().ConfigureAwait(false);
            }
            else if (!await _queryGate.WaitAsync(0).ConfigureAwait(false))
            {
                // Another query is already running, ignore this interval tick
                return;
            }

            Parser parser = null;

            try
            {
                // Restarts the timer at the beginning of every run, so even the first forced call
                // starts periodic polling.
                Timer.Start();

                var templateFilePath = FullPathAsId;

                // Without a path there is nothing to poll; the finally block still releases the
                // gate.
                if (templateFilePath.IsNullOrEmpty())
                {
                    return;
                }

                var defaultVideosFolderPath = string.Empty;

                byte[] bytes;

                if (TemplateIsFromLocalFile)
                {
                    // FileShare.ReadWrite lets the file be read while another program has it open
                    // for writing.
                    using (var fs = new System.IO.FileStream(templateFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        bytes = fs.ReadAll();
                    }
                }
                else
                {
                    bytes = await CloudFileStorage
                        .GetFileAsExcelAsync(templateFilePath, CancellationToken.None)
                        .ConfigureAwait(false);
                }

                Queried?.Invoke(templateFilePath);

                // The bytes are saved to a file first because ExcelReader is built from a file
                // name.
                var fileName = User.DatabaseId.SaveFile(bytes);
                var reader = new ExcelReader(fileName, LocalizationSystem.Culture);
                var extractedExcel = reader.ExtractExcelLines();
                var lexicon = reader.Lexicon;

                // TSV check: the lexicon being identical doesn't mean that the actual form is, as long as there are line and column shifts
                var templateChanged = extractedExcel.TSV != LastRenderedTemplateTSV
                                      || !LexiconEqualityComparer.Instance.Equals(lexicon, LastLexicon);

                // The template counts as changed if the TSV or lexicon differ, if the comment
                // count differs, or if a comment at the same index has another cell or text.
                // Example: same TSV and lexicon, comments [A1:"x"] against last [A1:"y"]: the
                // counts match, index 0 differs in text, so templateChanged becomes true.
                if (reader.Comments.Count() != LastComments.Count())
                {
                    templateChanged = true;
                }

                if (!templateChanged)
                {
                    for (var i = 0; i < reader.Comments.Count() && i < LastComments.Count(); i++)
                    {
                        var comment = reader.Comments.ElementAt(i);
                        var lastComment = LastComments.ElementAt(i);

                        if (comment.Cell != lastComment.Cell || comment.Text != lastComment.Text)
                        {
                            templateChanged = true;
                            break;
                        }
                    }
                }

                // After a failed run the template is rebuilt even when its content is unchanged.
                if (templateChanged || QueryMetAnExceptionDuringLastExecution)
                {
                    // With the flag on and no debugger attached, parsing is handed to the
                    // ParseTemplateOnWeb handler; otherwise the local Parser builds the template
                    // from the extracted lines, lexicon and comments.
                    if (FeatureFlagsManager.Instance.IsFeatureEnabled("ParseTemplateOnWeb") && !System.Diagnostics.Debugger.IsAttached)
                    {
                        Template = ParseTemplateOnWeb?.Invoke(templateFilePath);
                    }
                    else
                    {
                        parser = new Parser(extractedExcel.Lines, lexicon, reader.Comments);
                        Template = parser.GetTemplate(LocalizationSystem.Culture);

                        // This time fix-up is applied only to templates parsed locally.
                        ModelsHelper.FixWithTime(Template.VisualElements.Values);
                    }

                    var localDefaultVideosFolderPath = await CloudFileStorage
                        .GetDefaultVideosFolderForTemplateAsync(templateFilePath, CancellationToken.None)
                        .ConfigureAwait(false);

                    defaultVideosFolderPath = localDefaultVideosFolderPath;

                    // Check if warning needs to be displayed
                    CheckIfHasWarning(() =>
                    {

                        // Runs only after both warning checks have called their continuation, so a
                        // pending confirmation delays the render, the snapshot update and the
                        // timer restart.
                        var formModel = Template.CreateForm();

                        // The form date is reset only for a real content change, not for a retry
                        // after an exception.
                        if (templateChanged)
                        {
                            formModel.FormDate = DateTime.Now;
                        }

                        // Clears the list cache, then requests the lists that the new template's
                        // combos use, before the render is posted.
                        EqualizedListProvider.ResetCache();
                        WarmEqualizedListCache();

                        // Rendering is posted to the UI thread; the disposal check repeats because
                        // Dispose may run between posting and execution.
                        UIThreadHandler.Post(() =>
                        {
                            if (IsDisposed)
                            {
                                return;
                            }

                            FirstResponder.Current = null;
                            Render(formModel, defaultVideosFolderPath, true);
                            TemplateChanged?.Invoke();
                        });

                        // The snapshot is recorded right after the render is posted, not after the
                        // render completes.
                        LastRenderedTemplateTSV = extractedExcel.TSV;
                        LastLexicon = lexicon;
                        LastComments = reader.Comments;

                        // Resumes the polling that a warning check may have stopped while its
                        // confirmation was shown.
                        Timer.Start();

                    }, forceRun);
                }

                // Can run before the confirmations are answered, because the checks return as soon
                // as the handlers are called.
                QueryMetAnExceptionDuringLastExecution = false;
            }
            catch (Exception e)
            {
                // Errors from the Dropbox library, direct or nested, end the run without setting
                // the failure flag, so the next tick does not force a rebuild.
                if (e.IsOrContainsExceptionOf<DropboxException>())
                {
                    // Ignoring Dropbox exception
                    return;
                }

                // When user is dispatched to another form, the query may fail but we don't care about it.
                if (IsDisposed && e.IsOrContainsExceptionOf<ObjectDisposedException>())
                {
                    return;
                }

                // Marks the failure so that the next run rebuilds even an unchanged template.
                QueryMetAnExceptionDuringLastExecution = true;
                OnTemplateRenderingException?.Invoke();

                // Compares with the last remembered exception: two aggregate exceptions are
                // matched by their inner messages with leading and trailing periods trimmed, so
                // "Bad cell." equals "Bad cell"; other exceptions go through IsEqualToException.
                var isEqualToAnOldException = LastThrownException is AggregateException lastAggregateException
                                              && e is AggregateException newAggregateException
                    ? lastAggregateException.AreEqualInAggregateExceptions(newAggregateException, (e1, e2) => e1.Message.Trim('.') == e2.Message.Trim('.'))
                    : LastThrownException.IsEqualToException(e);

                // Offline errors and repeats of the last error are neither logged nor remembered,
                // so a persistent error is logged once; parsing errors are remembered but not
                // logged.
                if (!e.IsDueToOffline() && !isEqualToAnOldException)
                {
                    if (e is not NestParsingException)
                    {
                        Logger.Log("An error occured while getting and rendering the template.", e);
                    }

                    LastThrownException = e;
                }

                // Exceptions the handler does not take propagate out of QueryAsync.
                if (!ExceptionHandler.TryHandle(e))
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every path after the gate was acquired, including the early return for
                // an empty path.
                _queryGate.Release();
            }
        }

        /// <summary>
        /// Sets IsDisposed first so later queries and queued UI posts stop early, then disposes the
        /// view, the timer and the attachment manager.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            CurrentRender.SafeDispose();
            CurrentRender = null;
            Timer.SafeDispose();
            MemoryAttachmentManager.SafeDispose();
            // We don't dispose of the memory autoincrement manager because the editors can extend its lifespan
            MemoryAttachmentManager = null;
        }

        public void TranslateFormName(string language, bool shouldValidateMissingTranslation = true)
        {
            CurrentRender.TranslateFormName(language, shouldValidateMissingTranslation);
        }

        public void HideInvalidityIndicators()
        {
            CurrentRender.HideInvalidityIndicators();
        }

        public bool Validate()
        {
            return CurrentRender.Validate();
        }

        /// <summary>
        /// Public entry for rendering a given form: a null model is ignored, and the default videos
        /// folder is reset to an empty string.
        /// </summary>
        public void Render(FormModel model)
        {
            if (model == null)
            {
                return;
            }

            Render(model, string.Empty, true);
        }

        public void Translate(string language = null, bool shouldValidateMissingTranslation = true)
        {
            CurrentRender.Renderer.Translate(language, shouldValidateMissingTranslation);
        }

        #region Feed to Controller
        /// <summary>
        /// Runs three steps in order through an ActionQueue: the duplicate-caption check, the
        /// ignored-rules check, then callback, each check getting the next step as its
        /// continuation. withConfirmation affects only the duplicate step; the ignored-rules step
        /// always asks for confirmation.
        /// </summary>
        private void CheckIfHasWarning(Action callback, bool withConfirmation = false)
        {
            var actionQueue = new ActionQueue();
            actionQueue.Enqueue((Action next) =>
            {
                CheckForDuplicateTargetCaptions(next, withConfirmation);
            });
            actionQueue.Enqueue((Action next) =>
            {
                CheckForIgnoredRules(next, true);
            });
            actionQueue.Enqueue(callback);
            actionQueue.Run();
        }

        /// <summary>
        /// With confirmation requested and rules ignored, stops polling and continues only from the
        /// handler's callback, which also hides the modal on the UI thread; otherwise continues at
        /// once.
        /// </summary>
        void CheckForIgnoredRules(Action callback, bool withConfirmation = false)
        {
            if (withConfirmation && Template.IgnoredRules.Any())
            {
                Timer.Stop();

                ConfirmationHandler.TryHandleIgnoredRules(Template.IgnoredRules, () =>
                {
                    UIThreadHandler.Post(ModalContainer.Instance.HideModal);

                    callback?.Invoke();
                });

                return;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Rebuilds DuplicatedTargetCaptions from field captions and table column captions; other
        /// element kinds are skipped. Example: "Name", " name " and "NAME" all become "name", which
        /// is added to the list once.
        /// </summary>
        void CheckForDuplicateTargetCaptions(Action callback, bool withConfirmation = false)
        {
            DuplicatedTargetCaptions.Clear();

            var existingTargetCaptions = new HashSet<string>();

            Template.VisualElements.Values.ForEach(v =>
            {
                // Get the effective captions
                void addCaptionInListIfDuplicated(string caption)
                {
                    var lowerCaption = caption
                        .Trim()
                        .ToLowerInvariant();

                    if (existingTargetCaptions.Contains(lowerCaption))
                    {
                        if (!DuplicatedTargetCaptions.Contains(lowerCaption))
                        {
                            DuplicatedTargetCaptions.Add(lowerCaption);
                        }
                    }
                    else
                    {
                        existingTargetCaptions.Add(lowerCaption);
                    }
                }

                if (v is VisualField visualField)
                {
                    addCaptionInListIfDuplicated(visualField.Caption);
                }
                else if (v is VisualTable table)
                {
                    foreach (var column in table.Columns.Values)
                    {
                        addCaptionInListIfDuplicated(column.Caption);
                    }
                }
            });

            // With confirmation, stops the timer and continues only when the handler calls back;
            // callback is then handed to HideModal on the UI thread.
            if (withConfirmation && DuplicatedTargetCaptions.Any())
            {
                Timer.Stop();

                ConfirmationHandler.TryHandleDuplicateCaptions(DuplicatedTargetCaptions, () =>
                {
                    UIThreadHandler.Post(() => ModalContainer.Instance.HideModal(callback));
                });

                return;
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Goes through the editor elements of fields and table columns, and for each list combo
        /// with a ListId asks the provider for the list, fetching it remotely when the local result
        /// is null.
        /// </summary>
        private void WarmEqualizedListCache()
        {
            if (Template == null)
            {
                return;
            }

            foreach (var visualElement in Template.VisualElements.Values)
            {
                IEnumerable<IEditorElement> elements;

                if (visualElement is VisualField visualField)
                {
                    elements = new[] { visualField.EditorElement };
                }
                else if (visualElement is VisualTable visualTable)
                {
                    elements = visualTable.Columns.Values.Select(column => column.EditorElement);
                }
                else
                {
                    continue;
                }

                foreach (var editorElement in elements)
                {
                    if (editorElement is not ListCombo combo)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(combo.ListId))
                    {
                        continue;
                    }

                    // Getting the EqualizedList tells the pinger to ping the server
                    if (EqualizedListProvider.GetList(combo.ListId) == null)
                    {
                        EqualizedListProvider.GetListRemote(combo.ListId);
                    }
                }
            }
        }
        #endregion
    }
}
