/*
 * Holds the adapter choice for one conversion direction: a numeric AdapterType, a
 * DefaultAdapterType derived from whether the new (fwb) adapter is the default, and the three
 * labels offered for selection. The direction flag alone decides TypeLabel, which is CAD2ENF for a
 * writer and ENF2CAD for a reader.
 */
using System.Collections.Generic;
using Elysium.ApplicationBase;
using SettingUtilImpl.Properties;

namespace SettingUtilImpl.ViewModel.CadConfigurationViewModel
{
    public class AdapterTypeSelectionViewModel : ViewModelBase
    {
        private readonly bool _forWriter;

        public AdapterTypeSelectionViewModel(int adapterType, bool? isFwbAdapterDefault, bool forWriter)
        {
            this.AdapterType = adapterType;
            if (isFwbAdapterDefault != null)
            {
                // A true flag maps to 2 (new adapter) and false maps to 1 (legacy). A null flag
                // leaves DefaultAdapterType at its default of 0.
                this.DefaultAdapterType = (bool)isFwbAdapterDefault ? 2 : 1;
            }
            _forWriter = forWriter;
            // The first entry is labelled after whichever adapter is the default; with no default
            // given it is the legacy one.
            this.AdapterTypeList = new List<string>
            {
                isFwbAdapterDefault == true ? Resources.LabelUseDefaultNewAdapter : Resources.LabelUseDefaultLegacyAdapter,
                Resources.LabelUseLegacyAdapter,
                Resources.LabelUseNewAdapter
            };
        }

        public bool ForWriter => _forWriter;

        public bool ForReader => !_forWriter;

        public string TypeLabel
        {
            get
            {
                if (ForWriter)
                {
                    return "CAD2ENF";
                }
                else if (ForReader)
                {
                    return "ENF2CAD";
                }

                return null;
            }
        }

        /// <summary>
        /// Position 1 holds the legacy label and position 2 the new label, the same 1 and 2 used by
        /// DefaultAdapterType. Position 0 is the default entry.
        /// </summary>
        public List<string> AdapterTypeList
        {
            get;
            private set;
        }

        public int AdapterType
        {
            get;
            set;
        }

        public int DefaultAdapterType
        {
            get;
            private set;
        }
    }
}
