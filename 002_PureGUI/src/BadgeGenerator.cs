/*
 * Builds squad badges from an integer seed. Each GetBadge call seeds a fresh System.Random with
 * _seed, so the same seed gives the same badge, and the Next/Previous methods step the seed to
 * browse neighbouring badges. The seed starts at the server time in seconds when the single shared
 * instance is first created. Colors are picked from config constant codes and packed into one int
 * as red*1,000,000 + green*1000 + blue, which GetColorFromInt and GetIntFromColor convert to and
 * from Unity colors.
 */
using System;
using UnityEngine;


public class BadgeGenerator
{
	private const float RED_COEFF = 1000000f;
	private const float GREEN_COEFF = 1000f;

	private static BadgeGenerator _instance;

	private int _seed = int.MinValue;

	private BadgeGenerator()
	{
		_seed = MonoSingleton<SyncQueue>.get.serverTimeSec;
	}

	public static BadgeGenerator Instance()
	{
		if (_instance == null)
		{
			_instance = new BadgeGenerator();
		}
		return _instance;
	}

	public SyncData.Badge GetPreviousBadge()
	{
		_seed--;
		return GetBadge();
	}

	public SyncData.Badge GetNextBadge()
	{
		_seed++;
		return GetBadge();
	}

	public void IncrementSeed()
	{
		_seed++;
	}

	public void DecrementSeed()
	{
		_seed--;
	}

	public SyncData.Badge GetBadge()
	{
		// The draw order below is fixed: image color, then background color, then back, then
		// image. Reordering the draws changes the badge that every seed produces.
		System.Random rnd = new System.Random(_seed);

		SyncData.Badge badge = new SyncData.Badge();

		badge.image_color = GetRandomColorFromConst(ConfigConstants.squad_badge_colors, rnd);

		// A grey image color has no hue to shift, so the background is picked from its own list
		// instead.
		if (IsShadesOfGrey(badge.image_color))
		{
			badge.back_color = GetRandomColorFromConst(ConfigConstants.squad_badge_back_colors, rnd);
		}
		else
		{
			Color fColor = GetColorFromInt(badge.image_color);

			float hue, saturation, value;
			Color.RGBToHSV(fColor, out hue, out saturation, out value);

			int sign = rnd.Next(0, 1);
			hue = sign == 0 ? hue + 0.333f : hue - 0.333f;
			hue = hue % 1.0f;
			// Saturation lands between 0 and 0.999, in steps of 0.001.
			saturation = rnd.Next(0, 1000) / GREEN_COEFF;

			badge.back_color = GetIntFromColor(Color.HSVToRGB(hue, saturation, value));
		}

		badge.back = GetRandomStringFromConst(ConfigConstants.squad_badge_backs, rnd);
		badge.image = GetRandomStringFromConst(ConfigConstants.squad_badge_images, rnd);

		return badge;
	}

	private bool IsShadesOfGrey(int color)
	{
		var fColor = GetColorFromInt(color);
		return (fColor.r == fColor.b && fColor.b == fColor.g);
	}

	private string GetRandomStringFromConst(string[] constant, System.Random rndGen)
	{
		if (constant == null || constant.Length == 0)
		{
			return string.Empty;
		}

		string selectedConstant = constant[rndGen.Next(0, constant.Length)];

		return selectedConstant;
	}

	private int GetRandomColorFromConst(string[] constant, System.Random rndGen)
	{
		// An empty or missing list returns without drawing from rndGen, so every later draw shifts
		// by one.
		if (constant == null || constant.Length == 0)
		{
			return 0;
		}

		string selectedConstant = constant[rndGen.Next(0, constant.Length)];

		var constDict = LibProcessor.GetConfigConstantByCode(selectedConstant);

		if (constDict == null)
		{
			return 0;
		}

		var strArray = ConfigConstants.GetConstantValue(constDict) as string[];

		// Each channel string is scaled into its decimal slot, so "255", "128", "0" gives
		// 255128000.
		return (int)(float.Parse(strArray[0]) * RED_COEFF + float.Parse(strArray[1]) * GREEN_COEFF + float.Parse(strArray[2]));
	}

	public static Color GetColorFromInt(int color)
	{
		Color result = Color.white;
		// Decoding 255128000 gives red 255 and leaves 128000, which gives green 128 and blue 0.
		float redC = Mathf.FloorToInt(color / RED_COEFF);
		color -= (int)(redC * RED_COEFF);
		float greenC = Mathf.FloorToInt(color / GREEN_COEFF);
		color -= Mathf.FloorToInt(greenC * GREEN_COEFF);

		result.r = redC / 255.0f;
		result.g = greenC / 255.0f;
		result.b = color / 255.0f;
		return result;
	}

	public static int GetIntFromColor(Color color)
	{
		float red = color.r * 255.0f * RED_COEFF;
		float green = color.g * 255.0f * GREEN_COEFF;
		float blue = color.b * 255.0f;
		return (int)(red + green + blue);
	}
}
