// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;

namespace BranelorUserControls
{
    /// <summary>
    /// The selected array (well) of a multiwell layout and the button state of each electrode,
    /// by hardware ID.
    /// </summary>
    public class MultiwellLayoutSettings
    {
        private readonly Dictionary<int, MeaButtonStateInfo> buttonStates = new Dictionary<int, MeaButtonStateInfo>();

        public int SelectedArrayIndex { get; set; }

        public int SelecteArrayRow { get; set; }

        public int SelecteArrayColumn { get; set; }

        /// <summary>
        /// The button states by hardware ID; changing an entry's state changes the setting.
        /// </summary>
        public Dictionary<int, MeaButtonStateInfo> GetMeaButtonStates()
        {
            return buttonStates;
        }

        /// <summary>
        /// Replaces all button states with one entry per wired electrode of the layout: the
        /// electrodes in hardwareIDs (all of them when it is null) get the given state, the others
        /// Deselect.
        /// </summary>
        public void InitButtonStates(MeaLayout layout, IEnumerable<int> hardwareIDs, ButtonPanelItem.EnMeaButtonState state)
        {
            buttonStates.Clear();
            if (layout == null)
                return;

            var chosen = hardwareIDs == null ? null : new HashSet<int>(hardwareIDs);
            foreach (int hardwareID in layout.electrodes.Where(e => e.HardwareID >= 0).Select(e => e.HardwareID).Distinct())
            {
                bool inList = chosen == null || chosen.Contains(hardwareID);
                buttonStates[hardwareID] = new MeaButtonStateInfo(hardwareID, inList ? state : ButtonPanelItem.EnMeaButtonState.Deselect);
            }
        }
    }
}
