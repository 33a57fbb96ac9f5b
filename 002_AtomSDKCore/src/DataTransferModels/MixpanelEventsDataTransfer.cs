/*
 * Holds a list of event name strings as one payload.
 */
using System.Collections.Generic;

namespace Atom.SDK.Core.DataTransferModels
{
    class MixpanelEventsDataTransfer
    {
        internal List<string> Mixpanel_Event { get; set; }
    }
}
