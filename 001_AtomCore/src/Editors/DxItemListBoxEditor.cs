/*
 * Lets a property grid pick a Guid for a property from a list of Guid/text pairs that the edited
 * object supplies through IItemListSelection.ItemList, keyed by the property's name. FillControl
 * loads that list into the box, GetSelectedItem returns the chosen Guid, and the nested converter
 * turns a stored Guid back into its text for display.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Atom.Core.Editors
{
    public class DxItemListBoxEditor : DxListBoxEditor
    {
        public DxItemListBoxEditor()
            : base()
        {

        }

        /// <summary>
        /// Leaves the box empty when the edited object is not an IItemListSelection or its ItemList
        /// has no entry for this property.
        /// </summary>
        protected override void FillControl(ITypeDescriptorContext context, object selectedValue = null)
        {
            if (context == null || context.Instance == null || !(context.Instance is IItemListSelection))
                return;

            var itemList = (context.Instance as IItemListSelection).ItemList;
            if (itemList == null || !itemList.ContainsKey(context.PropertyDescriptor.Name))
                return;
            int i;

            List<CoupleGuidText> list = null;
            int selectedItem = -1;
            // A null or non-Guid value becomes Guid.Empty, so the loop below finds a match only if
            // some item has that Id.
            var selection = selectedValue != null && selectedValue is Guid ? (Guid)selectedValue : Guid.Empty;
            if (itemList.TryGetValue(context.PropertyDescriptor.Name, out list) && list != null)
            {
                Control.ValueMember = "Id";
                Control.DisplayMember = "Text";
                selectedItem = -1;
                i = 0;
                foreach (var item in list)
                {
                    // If the selection matches the third item added, selectedItem ends as 2.
                    if (selection == item.Id)
                        selectedItem = i;
                    Control.Items.Add(item);
                    i++;
                }

                // The index is set only when a value was passed; if no item matched, -1 leaves
                // nothing selected.
                if (selectedValue != null)
                    Control.SelectedIndex = selectedItem;
            }


            
        }

        /// <summary>
        /// Returns Guid.Empty when nothing is selected, which ConvertTo shows as "NoSelection".
        /// </summary>
        protected override object GetSelectedItem(ITypeDescriptorContext context)
        {
            if (Control.SelectedItem == null)
                return Guid.Empty;
            else
                return ((CoupleGuidText)Control.SelectedItem).Id;
        }

        public class ItemListBoxConverter : TypeConverter
        {
            public ItemListBoxConverter() : base()
            {
            }

            /// <summary>
            /// Finds the text by scanning the same per-property list for the Guid; an empty Guid, a
            /// missing list or no match all give the localized "NoSelection".
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (value == null || (Guid)value == Guid.Empty)
                    return Localization.GetString("NoSelection");

                if (context == null || context.Instance == null || !(context.Instance is IItemListSelection))
                    return Localization.GetString("NoSelection");

                var itemList = (context.Instance as IItemListSelection).ItemList;
                if (itemList==null)
                    return Localization.GetString("NoSelection");

                if (itemList == null && !itemList.ContainsKey(context.PropertyDescriptor.Name))
                    return Localization.GetString("NoSelection");

                List<CoupleGuidText> list = null;

                if (itemList.TryGetValue(context.PropertyDescriptor.Name, out list) && list != null)
                {
                    foreach (var item in list)
                    {
                        if (item.Id == (Guid)value)
                            return item.Text;
                    }
                }
                return Localization.GetString("NoSelection");
            }
        }
    }
}
