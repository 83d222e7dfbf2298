/*
 * Registers an external content library add-in with its host. Initialize saves the host services,
 * mount point and parsed configuration in static properties, which DisplayTypes, GetIconImage and
 * CreateContext read later, so Initialize must run first. Every context is built from that shared
 * configuration, and the session is ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Tridion.ExternalContentLibrary.V2;

namespace BynderProvider
{
	[System.AddIn.AddIn("BynderProvider", Version = "3.0.0.1")]
	public class Bynder : IContentLibrary
	{
		internal static NLog.Logger _logger = NLog.LogManager.GetLogger("BynderProvider");
		internal static IHostServices HostServices { get; private set; }
		internal static string MountPointId { get; private set; }
		internal static Configuration Configuration { get; private set; }

		public IList<IDisplayType> DisplayTypes 
		{ 
			get 
			{ 
				// A new array is built on each read, with five file types and one folder type.
				return new IDisplayType[]
				{
					HostServices.CreateDisplayType("Bynder_image", "Bynder Image", EclItemTypes.File),
					HostServices.CreateDisplayType("Bynder_video", "Bynder Video", EclItemTypes.File),
					HostServices.CreateDisplayType("Bynder_audio", "Bynder Audio", EclItemTypes.File),
					HostServices.CreateDisplayType("Bynder_document", "Bynder Document", EclItemTypes.File),
					HostServices.CreateDisplayType("Bynder_asset", "Bynder Asset", EclItemTypes.File),
					HostServices.CreateDisplayType("Bynder_metaproperty", "Bynder Meta Property Folder", EclItemTypes.Folder),
				};
			} 
		}

		public IContentLibraryContext CreateContext(IEclSession session)
		{
			return new BynderContext(Configuration);
		}

		public byte[] GetIconImage(string theme, string iconIdentifier, int iconSize)
		{
			return HostServices.GetIcon(GetIconBasePath(), theme, iconIdentifier, iconSize);
		}

		public void Initialize(string mountPointId, string configurationXmlElement, IHostServices hostServices)
		{
			_logger.Debug("Initialize {mountPoint}", mountPointId);
			HostServices = hostServices;
			MountPointId = mountPointId;
			// XElement.Parse throws on malformed XML, but the two properties set above stay
			// assigned.
			Configuration = new Configuration(XElement.Parse(configurationXmlElement));
		}

		private string GetIconBasePath()
		{
			// CodeBase is a file URI, so its path is unescaped to get a real directory for the
			// Themes folder.
			var uBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			return Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uBuilder.Path)), "Themes");
		}

		public void Dispose() { }
	}
}
