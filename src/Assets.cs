/*
 * Loads an asset bundle embedded in the assembly into a shared static field, then reads an
 * embedded sound bank and registers its bytes with SoundAPI.
 */
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Natsu
{
    public static class Assets
	{
		public static AssetBundle MainAssetBundle = null;

		public static void PopulateAssets()
		{
			// The null check loads the bundle only once, but the sound bank below is added on
			// every call.
			if (MainAssetBundle == null)
			{
				using (var assetStream =
					Assembly.GetExecutingAssembly().GetManifestResourceStream("Natsu.natsuassets"))
				{
					MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
				}
			}

			using (Stream m = Assembly.GetExecutingAssembly().GetManifestResourceStream("Natsu.Natsu.bnk"))
			{
				var bytes = new byte[m.Length];
				m.Read(bytes, 0, bytes.Length);
				SoundAPI.SoundBanks.Add(bytes);
			}
		}
	}
}
