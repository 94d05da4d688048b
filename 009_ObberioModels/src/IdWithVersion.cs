/*
 * Pairs a GUID with nullable version numbers for template, existing tags, form and configurations
 * models, so any of them can be absent.
 */
using System;

namespace Obberio.Models
{
    public class IdWithVersion
    {
        public Guid Id { get; set; }

        public int? TemplateModelVersion { get; set; }

        public int? ExistingTagsModelVersion { get; set; }

        public int? FormModelVersion { get; set; }

        public int? ConfigurationsModelVersion { get; set; }
    }
}
