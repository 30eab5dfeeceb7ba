/*
 * Day-of-week items with a selection flag, a day number and full and short names, plus a
 * collection that prints the short names of its selected items.
 */
using System;
using System.Linq;
using System.Text;

namespace HeatMaps.GUI.Report
{
    [Serializable]
    [GardalorSerializable]
    /// <summary>
    /// <see cref="SelectableObjectDayOfWeek"/> serializer-friendly container. 
    /// </summary>
    public class SelectableObjectDayOfWeek : FaceVACSPlugin.GUI.ComboWithCheckBoxesItem
    {
        public int DayOfWeek { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// Each get builds a new collection with all days selected, named in the current
        /// localization language, ordered Monday to Saturday with Sunday last.
        /// </summary>
        public static SelectableObjectDayOfWeekItems DefaultDaysOfWeekCombo
        {
            get
            {
                var culture = Localization.LocalizationManager.Instance.CurrentLanguage;
                var res = new SelectableObjectDayOfWeekItems();
                for (int day = 1; day < 7; day++)
                {
                    res.Add( new SelectableObjectDayOfWeek(day, true,   culture.DateTimeFormat.DayNames[day], culture.DateTimeFormat.AbbreviatedDayNames[day]));
                }
                //Замена картинки и строчку по локализации для воскресенья. Но для этого еще и номер дня менять, чтобы конвертация для алгоритма работала корректно,
                res.Add(new SelectableObjectDayOfWeek(0, true, culture.DateTimeFormat.DayNames[0], culture.DateTimeFormat.AbbreviatedDayNames[0]));
                return res;

            }
        }

        public SelectableObjectDayOfWeek(int dayOfWeek, bool isSelected, string name, string shortName) : base(name)
        {
            this.IsSelected = isSelected;
            DayOfWeek = dayOfWeek;
            Name = name;
            ShortName = shortName;
        }
    }

    public class SelectableObjectDayOfWeekItems : System.Collections.ObjectModel.ObservableCollection<SelectableObjectDayOfWeek>
    {
        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (SelectableObjectDayOfWeek item in this.Items)
            {
                if (item.IsSelected)
                {                    
                    builder.Append(item.ShortName );
                    builder.Append(',');
                }
            }
            // Each selected short name is followed by a comma and the last comma is trimmed, so
            // Monday and Wednesday give "Mon,Wed" in English, and no selection gives an empty
            // string.
            return builder.ToString().TrimEnd(',');
        }

    }
}
