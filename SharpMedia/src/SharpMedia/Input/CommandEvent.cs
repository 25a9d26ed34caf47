/*
 * Declares the delegate for HUD command events, which carries the sender and the HUDCommands
 * value.
 */
using Velravan.SimpleHUD;
using Velravan.DShowPlayer;

namespace SharpMedia.Input
{
    public delegate void CommandEvent(object sender, HUDCommands command);
}
