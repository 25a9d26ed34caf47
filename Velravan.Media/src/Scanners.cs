using System;
using System.IO;
using System.Collections.Generic;

namespace Velravan.Media
{
	/// <summary>
	/// Provides an interface for scanning media.
	/// <para>Note that a scanner does NOT store data itself; it simply calls the addMedia function for a new VideoData it finds.
	///  It is up to the caller to store this data persistent.</para>
	/// </summary>
	public abstract class TypeScanner
	{
		/// <summary>
		/// Represents the media type to be scanned. (<code>&quot;anime&quot;</code>, <code>&quot;movie&quot;</code>, <code>&quot;tvshow&quot;</code>, etc.)
		/// </summary>
		public string Type { get; set; }
		
		/// <summary>
		/// The extensions that will be treated as video files.
		/// </summary>
		public List<string> VideoExtensions { get; private set; }
		/// <summary>
		/// The extensions that will be treated as disc image files.
		/// </summary>
		public List<string> DiscImageExtensions { get; private set; }
		/// <summary>
		/// The extensions that will be treated as picture files.
		/// </summary>
		public List<string> PictureExtensions { get; private set; }
		
		/// <summary>
		/// Constructor used by scanners. Sets the media type and initializes file extensions.
		/// </summary>
		public TypeScanner(string type)
		{
			Type = type;
			
			// Copies are made so a scanner can add extensions without changing the shared
			// MediaUtil defaults.
			VideoExtensions = new List<string>(MediaUtil.BasicVideoExtensions);
			DiscImageExtensions = new List<string>(MediaUtil.BasicDiscImageExtensions);
			PictureExtensions = new List<string>(MediaUtil.BasicPictureExtensions);
		}
		
		/// <summary>
		/// Determines the type of video (video file, picture, etc.) of a file.
		/// </summary>
		protected string GetVideoType(string filename)
		{
			filename = filename.ToLower();
			string ext = Path.GetExtension(filename);
			if (ext.Length == 0) //if a file has no extension, for now just ignore it
				return null;
			ext = ext.Substring(1);
			
			// Compared against the lowered name, so VIDEO_TS.IFO also matches; other DVD files
			// such as .vob fall through and are ignored unless listed as video.
			if (filename == "video_ts.ifo")
				return "video_ts";
			if (VideoExtensions.Contains(ext))
				return "media";
			if (DiscImageExtensions.Contains(ext))
				return "media";
			return null;
		}
		
		/// <summary>
		/// This method performs the actual scanning. It should call MediaUtil.FindImage() to get artwork paths.
		/// <para>rootPath: The root path containing media to scan.</para>
		/// <para>exists: A function to determine if a VideoData already exists. Can be null.</para>
		/// <para>mediaAdded: The function to call for each new media.</para>
		/// </summary>
		public abstract void Scan(string rootPath, Predicate<VideoData> exists, Action<VideoData> mediaAdded);
	}
	
	/// <summary>
	/// The Anime type scanner.
	/// </summary>
	public class AnimeScanner : TypeScanner
	{
		public AnimeScanner(string type) : base(type) {}
		
		public override void Scan(string rootPath, Predicate<VideoData> exists, Action<VideoData> mediaAdded)
		{
			//Get the volume info
			string volume = new DriveInfo(rootPath).VolumeLabel;
			
			//Make sure rootPath ends with a directory separator
			rootPath = rootPath.EndsWith("" + Path.DirectorySeparatorChar) ? rootPath : (rootPath + Path.DirectorySeparatorChar);
			
						
			//Get the directories we'll be examining
			List<string> dirs = new List<string>();
			foreach(string a in Directory.GetDirectories(Path.Combine(rootPath, Type)))
			{
				string name = Path.GetFileName(a);
				if (name.StartsWith(".") || name.StartsWith("_"))
					continue;
				
				// Only one level of "#" grouping is expanded; a "#" folder inside a group is
				// treated as a show.
				if (name.StartsWith("#"))
				{
					//The directory represents a group of shows, scan all the sub-directories as shows
					dirs.AddRange(Directory.GetDirectories(a));
				}
				else
				{
					//This is a show
					dirs.Add(a);
				}
			}
			
			//Go through each show directory, attempting to find each show's name, season, artwork path, etc.
			foreach (string d in dirs)
			{
				string show = Path.GetFileName(d);
				// Repeated because shows taken from a "#" group were added without the outer
				// filter.
				if (show.StartsWith(".") || show.StartsWith("_"))
					continue;
				
				//Attempt to find the show's artwork
				string artwork = MediaUtil.FindImage(d, PictureExtensions);
				// Artwork is made relative the same way as video paths; missing artwork becomes an
				// empty string below.
				if (artwork != null)
					artwork = artwork.Replace(rootPath, "");
				
				//Go through every file
				foreach(string file in Directory.GetFiles(d, "*", SearchOption.AllDirectories))
				{
					string format = GetVideoType(Path.GetFileName(file));
					
					if (format != null)
					{
						var video = new VideoData();
						// Paths are stored relative to the drive root, paired with the volume
						// label, so the same library can be matched when the drive is mounted
						// elsewhere.
						video.path = file.Replace(rootPath, "");
						video.volume = volume;
						
						// The existence check runs before any file metadata is read, so known
						// files cost no FileInfo lookup; a null predicate treats every file as
						// new.
						if (exists == null || !exists(video))
						{
							var fileInfo = new FileInfo(file);
							if (format == "media")
								VideoData.ParseAnimeFilename(video, file); //Get title/season/episode info. Works even if it's a disc image
							// Season is forced to 0 after parsing, overriding whatever
							// ParseAnimeFilename set.
							video.season = 0; //Always use season 0
							
							// Extension includes the leading dot, and GetVideoType already
							// returned null for files without one, so Substring(1) cannot fail
							// here.
							var ext = fileInfo.Extension.Substring(1);
							video.mimetype = MediaUtil.GetMimeType(ext);
							video.filesize = fileInfo.Length;
							
							video.show = show;
							video.type = Type;
							// Creation time, not last write time, is reported as lastmodified, as
							// a Windows file time (100 ns ticks since 1601).
							video.lastmodified = fileInfo.CreationTime.ToFileTime();
							video.format = format;
							video.artwork = artwork != null ? artwork : "";
							
							mediaAdded(video);
						}
					}
				}
			}
		}
	}
}
