// The game's server stand-in, issue 20's part: the bundles' content, the images' (blank), the error the debug panel's "Houston" asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public partial class GameServer
{
	/// <summary>
	/// The debug panel's "Houston" sends this action so that the server answers it with an error; a notify-only one,
	/// as the client then keeps its error screen (with Report) up rather than restarting at once.
	/// </summary>
	void On___this_action_produce_error(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		((Dictionary<string, object>)reply["system"])["errors"] = new object[]
		{
			new Dictionary<string, object> { { "code", "produced_error" }, { "notify_only", true } },
		};
	}

	/// <summary>
	/// A bundle for GET /bundles/.../NAME.unity3d: a zip (the engine stand-in's bundle) holding one blank asset named as
	/// the bundle, the texture or music clip the client takes out of it by that name.
	/// </summary>
	static byte[] Bundle(string file)
	{
		using (var bytes = new MemoryStream())
		{
			using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
			{
				zip.CreateEntry(Path.GetFileNameWithoutExtension(file));
			}
			return bytes.ToArray();
		}
	}

	/// <summary>An image for GET /images/NAME.png (an inbox message's image_id): a blank 1x1 PNG, as missing art is.</summary>
	static byte[] Image(string path)
	{
		Log("GET " + path + ": a blank image");
		return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
	}
}
