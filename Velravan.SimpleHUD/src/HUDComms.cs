namespace Velravan.SimpleHUD
{
    /// <summary>
    /// Raised with one of the HUDCommands values for the receiver to act on.
    /// </summary>
    public delegate void HUDCommandEvent(object sender, HUDCommands command);

    /// <summary>
    /// Commands that the HUD can send to the receiver.
    /// </summary>
    public enum HUDCommands
    {
        /// <summary>
        /// Move up in the menu.
        /// </summary>
        Up,
        /// <summary>
        /// Move down in the menu.
        /// </summary>
        Down,
        /// <summary>
        /// Move left in the menu.
        /// </summary>
        Left,
        /// <summary>
        /// Move right in the menu.
        /// </summary>
        Right,
        /// <summary>
        /// Page up in the menu.
        /// </summary>
        PageUp,
        /// <summary>
        /// Page down in the menu.
        /// </summary>
        PageDown,
        /// <summary>
        /// Select menu entry.
        /// </summary>
        Select,
        /// <summary>
        /// Go back in the menu.
        /// </summary>
        Back,
        /// <summary>
        /// Exit the program.
        /// </summary>
        Exit,
        /// <summary>
        /// Run the given media.
        /// </summary>
        Media,
        /// <summary>
        /// Change display to fullscreen mode.
        /// </summary>
        Fullscreen,
        /// <summary>
        /// Change display to exclusive fullscreen mode.
        /// </summary>
        ExclusiveFullscreen,
        /// <summary>
        /// Perform software update.
        /// </summary>
        Update,
        /// <summary>
        /// Open the web menu in browser.
        /// </summary>
        Web,
        /// <summary>
        /// Presets and playback commands carry no meaning here; the receiver decides what each one
        /// does.
        /// </summary>
        Preset1,
        Preset2,
        Preset3,
        Play,
        Pause,
        PlayPause,
        Stop,
        Forward,
        Rewind,
        Next,
        Previous,
        /// <summary>
        /// A raw key press, for handling outside the menu navigation commands.
        /// </summary>
        KeyPress,
        /// <summary>
        /// A typed character; the tag is the char.
        /// </summary>
        Keyboard,
        /// <summary>
        /// Look the title up on the web.
        /// </summary>
        Scrape,
        /// <summary>
        /// Open the settings (the volumes page).
        /// </summary>
        Settings,
        /// <summary>
        /// Open the context options of the video.
        /// </summary>
        Options,
        TitleMenu,
        ChapterPrev,
        ChapterNext,
        /// <summary>
        /// Cycle the filter of the episode list.
        /// </summary>
        ChangeState,
        /// <summary>
        /// Show or hide the volume labels of the episode list.
        /// </summary>
        ChangeProgramState,
        /// <summary>
        /// Mark the episode watched.
        /// </summary>
        Rename,
        /// <summary>
        /// Show or hide offline titles.
        /// </summary>
        LargeValue,
        SwitchWindowedMode,
        SwitchFullscreenMode,
        BarToggle,
        Aspect,
        VideoZoomIn,
        VideoZoomOut,
        VolumeUp,
        VolumeDown,
        MousePosition,
        MouseToggle,
        GarbageCollect,
        Screenshot,
        ToggleFPS
    }

}
