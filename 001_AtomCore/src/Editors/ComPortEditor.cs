/*
 * Drop-down editor that fills the base editor's Control with the current serial port names and
 * preselects the port matching the current value, ignoring case.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

namespace Atom.Core.Editors
{
    public class ComPortEditor : ListBoxEditor
    {
        protected override void FillControl(ITypeDescriptorContext context, object selectedValue = null)
        {
            string[] portList = SerialPort.GetPortNames();

            string selectedPort = selectedValue?.ToString();
            int selectedIndex = -1;

            int i = 0;
            foreach (var port in portList)
            {
                if (selectedPort != null && selectedPort.Equals(port, System.StringComparison.InvariantCultureIgnoreCase))
                    selectedIndex = i;

                // the possible values
                Control.Items.Add(port);

                i++;
            }

            // When a value is given but no port matches, selectedIndex stays -1 and the selection
            // is cleared.
            if (selectedValue != null)
                Control.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Returns the control's text rather than a list item.
        /// </summary>
        protected override object GetSelectedItem(ITypeDescriptorContext context)
        {
            return Control.Text;
        }
    }
}
