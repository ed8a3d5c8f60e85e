/*
 * Chooses a cell template from each row's CellType, so one ListView can mix category, text,
 * switch, image and button cells. The six template properties must be assigned before the list
 * renders.
 */
using System;
using Xamarin.Forms;
using NORDELIX.Params;

namespace NORDELIX.Cells
{
    public class NordelixCellDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate SwitchTemplate { get; set; }
        public DataTemplate SwitchAndTextTemplate { get; set; }
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate RightButtonTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(Object item, BindableObject container)
        {
            // Items must be NordelixCellData: any other type throws on the cast, and null throws
            // too. Unknown CellTypes, including Empty, use TextTemplate. An unset template
            // property returns null.
            switch (((NordelixCellData)item).CellType)
            {
                case CellType.Title:
                    return CategoryTemplate;
                // Text, password, picker, numeric, range, date, time and text-and-picker rows all
                // carry CellType.Text and share this template; they differ only in the Detail they
                // produce.
                case CellType.Text:
                    return TextTemplate;
                case CellType.Switch:
                    return SwitchTemplate;
                case CellType.SwitchAndText:
                    return SwitchAndTextTemplate;
                case CellType.Image:
                    return ImageTemplate;
                case CellType.RightButton:
                    return RightButtonTemplate;
                default:
                    return TextTemplate;
            }
        }
    }

}
