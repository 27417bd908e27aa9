/*
 * Base user control whose virtual UpdateData and Reset do nothing unless overridden.
 */
using System.Windows.Forms;

namespace TelnetSamples.Pages
{
    class BasePage : UserControl
    {
        public virtual void UpdateData(bool updateUi)
        {

        }
        public virtual void Reset()
        {
        }
    }
}
