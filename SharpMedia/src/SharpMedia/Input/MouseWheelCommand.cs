/*
 * Mouse-wheel binding that maps a scroll direction to a HUD command. Up serializes as a plain
 * bool, and Key collapses it to 1 (up) or 0 (down).
 */
using System.Windows.Forms;
using Velravan.SimpleHUD;
using System.Xml.Serialization;

namespace SharpMedia.Input
{
    public class MouseWheelCommand : InputCommand
    {
        private bool up;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public MouseWheelCommand()
        {
        }

        public bool Up
        {
            get
            {
                return up;
            }
            set
            {
                up = value;
            }
        }


        public MouseWheelCommand(bool up, HUDCommands command)
        {
            this.up = up;
            this.command = command;
        }


        public override int Key
        {
            // Only two Key values exist, one for each wheel direction.
            get { return up ? 1 : 0; }
        }
    }
}
