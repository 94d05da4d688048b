/*
 * Quick link that also carries child quick links for row groups, starting empty.
 */
using System.Collections.Generic;

namespace UIUtilities;

public class FormTableQuickLinkInfo : QuickLinkInfo
{
    public FormTableQuickLinkInfo() => this.RowGroupInfos = new List<QuickLinkInfo>();

    public List<QuickLinkInfo> RowGroupInfos { get; set; }
}
