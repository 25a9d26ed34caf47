/*
 * Mouse-button binding that maps a MouseButtons value to a HUD command. Key is the button's
 * numeric enum value, and ToString is the button's enum name.
 */
using System.Windows.Forms;
using Velravan.SimpleHUD;
using System.Xml.Serialization;
namespace SharpMedia.Input
{
    public class MouseCommand : InputCommand
    {
        private MouseButtons button;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public MouseCommand()
        {
        }

        public MouseButtons Button
        {
            get
            {
                return button;
            }
            set
            {
                button = value;
            }
        }

        public MouseCommand(MouseButtons button, HUDCommands command)
        {
            this.button = button;
            this.command = command;
        }

        public override int Key
        {
            // MouseButtons is a flags enum, so a combined value such as Left|Right gives one
            // combined number.
            get { return (int)button; }
        }

        public override string ToString()
        {
            return Button.ToString();
        }
    }
}
