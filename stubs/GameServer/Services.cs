// Stands in for the game's server, its services: the bundles' content, the images' (blank), the error the debug panel's "Houston" asks for, the store's coupon check.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public partial class GameServer
{
	/// <summary>
	/// The debug panel's "Houston" sends this action so that the server answers it with an error; not a notify-only one,
	/// so the client's error screen offers Report, and with the world, so the client keeps that screen up rather than
	/// restarting at once.
	/// </summary>
	void On___this_action_produce_error(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		((Dictionary<string, object>)reply["system"])["errors"] = new object[]
		{
			new Dictionary<string, object> { { "code", "produced_error" }, { "message_code", "fprr_message" } },
		};
		reply["world"] = p.World;
	}

	/// <summary>The textures a land bundle (hires_land, hires_land_2, ..., midres_land) holds: those its processor asks for by name.</summary>
	static readonly string[] LandTextures =
	{
		"Land_BridgeAlbedoNew", "Land_TitaniumAlbedo", "Land_Geyser1Albedo", "Land_Geyser2Albedo", "Land_CrystalsAlbedo", "Land_RockUpAlbedo",
		"Land_RockSideAlbedo", "Land_BridgeGlowMask", "Land_BridgeNoiseMask", "Land_GridSandAlbedo", "Land_GridRockAlbedo", "Land_Platform", "Land_PlatformDestroyed",
	};

	/// <summary>
	/// A bundle for GET /bundles/.../NAME.unity3d: a zip (the engine stand-in's bundle) holding one blank asset named as
	/// the bundle, the texture or music clip the client takes out of it by that name; a land bundle holds the land's textures.
	/// </summary>
	static byte[] Bundle(string file)
	{
		using (var bytes = new MemoryStream())
		{
			using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
			{
				zip.CreateEntry(Path.GetFileNameWithoutExtension(file));
				foreach (string name in file.Contains("_land") ? LandTextures : new string[0])
				{
					zip.CreateEntry(name);
				}
			}
			return bytes.ToArray();
		}
	}

	/// <summary>
	/// A store coupon (the settings' coupon button): standing in for the store's coupon check, the server knows no coupon
	/// and refuses each one with a popup the client shows on this reply.
	/// </summary>
	void On_promo_coupon_use(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		Log("coupon " + action.GetValueOrDefault("coupon") + ": refused");
		SendNotice("popups", p.Id, new Dictionary<string, object>
		{
			{ "popup_type", "info" }, { "title", "fsc_tstore_failed_title_text" }, { "description", "fsc_tstore_failed_message_text" }, { "error", true },
			{ "buttons", new[] { new Dictionary<string, object> { { "text", "fsc_tstore_ok_text" } } } }
		});
	}

	/// <summary>An image for GET /images/NAME.png (an inbox message's image_id): a blank 1x1 PNG, as missing art is.</summary>
	static byte[] Image(string path)
	{
		Log("GET " + path + ": a blank image");
		return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
	}
}
