/*
 * Base for a video source drawn through Direct3D, holding the allocator that supplies frames, the
 * HUD video it serves and the flags used to restart after an unload. Update drains the HUD video's
 * queued commands and hands each to the subclass's HandleVideoCommand. UpdateTexture copies the
 * allocator's current image into a field that Texture returns. videoLoadLock is static, so loading
 * and unloading are serialized across every instance.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;
using Velravan.DShowPlayer;
using Velravan.SimpleHUD;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SharpMedia.MDX
{
    public abstract class MDXVideo
    {
        public Allocator2 allocator;
        public bool restart = false;
        public bool resumeAfterRestart = false;
        public TimeSpan restartPosition;
        public HUDVideo2 video;
        public static object videoLoadLock = new object();
        public bool Disposed = false;

        protected MDXForm form;

        public abstract Player Player { get; }
        public abstract void Unload();
        public abstract void Restart();

        public MDXVideo(MDXForm form, HUDVideo2 video) { this.form = form; this.video = video; }
        public virtual void Update()
        {
            // Drains the whole queue on each call, handling commands in the order they were
            // queued.
            while (video.Updater.PendingCommands.Count > 0)
            {
                KeyValuePair<HUDVideo2.VideoCommands, object[]> pc = video.Updater.PendingCommands.Dequeue();
                this.HandleVideoCommand(pc.Key, pc.Value);
            }
        }

        public Microsoft.DirectX.Direct3D.Texture Texture
        {
            get
            {
                // Returns null once the allocator is cleared, even if an older texture is still
                // cached.
                if (this.allocator != null)
                    return this.texture;
                else
                    return null;
            }
        }

        Microsoft.DirectX.Direct3D.Texture texture;

        public void UpdateTexture()
        {
            // Refreshes the cached texture; Texture keeps returning the old image until this runs
            // again.
            if (allocator != null)
                texture = allocator.GetImage();
            else
                texture = null;
        }

        public abstract void HandleVideoCommand(HUDVideo2.VideoCommands command, object[] parameters);
    }
}
