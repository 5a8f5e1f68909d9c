/*
 * Kinds of history action; CLICK is the only member.
 */
using CalraTo.Viewer.Presentation.Snapshots.Models;


namespace CalraTo.Viewer.Presentation.History
{
    public enum HistoryActionType { CLICK, }
}
