/*
 * Bundles a draft's info, its changes and its form model into one recovery snapshot under a newly
 * generated, normalized id. The lite classes carry only a name and a date. RecoveryDraftLiteEntity
 * reads them nested under FormModel, where the date is named FormDate.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Document
{
    public class RecoveryDraft
    {
        public RecoveryDraft(DraftInfo draftInfo, List<DraftChange> draftChanges, FormModel formModel)
        {
            Id = Peak.Tools.CommonExtensions.Normalize(System.Guid.NewGuid());
            DraftInfo = draftInfo;
            // Only the reference is stored, so any later change the caller makes to the list also
            // shows here.
            DraftChanges = draftChanges;
            FormModel = formModel;
        }

        public string Id { get; set; }

        public DraftInfo DraftInfo { get; set; }

        public List<DraftChange> DraftChanges { get; set; }

        public FormModel FormModel { get; set; }
    }

    
    public class RecoveryDraftLite
    {
        public string Name { get; set; }
        public DateTimeOffset Date { get; set; }
    }

    public class RecoveryDraftLiteEntity
    {
        [JsonProperty("FormModel")]
        public FormModelLite FormModel { get; set; }

        public class FormModelLite
        {
            public string Name { get; set; }
            public DateTimeOffset FormDate { get; set; }
        }
    }
}
