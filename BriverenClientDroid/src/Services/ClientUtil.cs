/*
 * Picks action bar colors from the application's current theme and renders a single icon-font
 * glyph into a bitmap drawable. Both color methods read the theme from the application object, so
 * Application.Context must be the app's own application class. GetIconFromFont loads the font from
 * assets and paints the glyph on a fixed 50-unit square scaled by the screen's scaled density. It
 * then wraps the bitmap for use wherever a Drawable is expected.
 */
using Android.App;
using Android.Graphics;

namespace Briveren.Client.Droid.Services
{
    public class ClientUtil
    {
        /// <summary>
        /// Named glyphs of the icon fonts; the value is the glyph's character.
        /// </summary>
        public enum Font
        {
            ButtonDefaultSafe = 0xE445
        }

        public static Color GetActionBarBackgroundColor()
        {
            AndroidTheme androidTheme = ((PrinerenApplication)Application.Context).AppTheme;
			if (androidTheme == AndroidTheme.HoloLight) {
				return Application.Context.Resources.GetColor (Resource.Color.home_activity_title_background_holo_light);
			} 
            else if (androidTheme == AndroidTheme.HoloLightDarkActionBar) 
            {
                return Application.Context.Resources.GetColor(Resource.Color.home_activity_title_background_holo_light_dark_action);
            }

            // Themes other than the two Holo Light variants fall back to black.
            return Application.Context.Resources.GetColor (global::Android.Resource.Color.Black);
        }

		public static Color GetActionBarForegroundColor() {
            AndroidTheme androidTheme = ((PrinerenApplication)Application.Context).AppTheme;
			if (androidTheme == AndroidTheme.HoloLight) {
				return Application.Context.Resources.GetColor (Resource.Color.general_text);
			} 
            else if (androidTheme == AndroidTheme.HoloLightDarkActionBar)
            {
                return Application.Context.Resources.GetColor(Resource.Color.home_activity_title_foreground_holo_light_dark_action);
            }
			// Any other theme gets white text.
			return Application.Context.Resources.GetColor (Resource.Color.white);
		}

        public static Android.Graphics.Drawables.Drawable GetIconFromFont(string unicodeChar, Data.General.FontType fontType, int? relativeTextSize = null, float? relativeTextY = null, Color? color = null)
        {
            float scale = Application.Context.Resources.DisplayMetrics.ScaledDensity;
            // The bitmap is 50 scaled pixels square; with a ScaledDensity of 2 it is 100 by 100
            // pixels.
            int width = (int)(50 * scale);
            int height = (int)(50 * scale);

            Bitmap convertedDrawable = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(convertedDrawable);
            Paint paint = new Paint();

            if (color.HasValue)
            {
                paint.Color = color.Value;
            }
            else
            {
                paint.Color = Application.Context.Resources.GetColor(Resource.Color.gray_dark);
            }

            // Text starts 6 scaled pixels from the left edge, which is 12 pixels at a density of
            // 2.
            float xStart = 6 * scale;
            float yStart;
            int fontSize;
            string fontLocation = string.Empty;
            if (fontType == Data.General.FontType.GlyphIcons)
            {
                fontLocation = "fonts/glyphicons.otf";
                if (!relativeTextSize.HasValue)
                {
                    relativeTextSize = 37;
                }
                if (!relativeTextY.HasValue)
                {
                    // Glyph icons default to size 37 with a baseline 5 units lower; at density 2
                    // that gives a font size of 74 and a baseline at (37 + 5) * 2 = 84.
                    relativeTextY = 2 + 3;
                }
                fontSize = (int)((relativeTextSize * scale)).Value;
                yStart = (relativeTextSize.Value + relativeTextY.Value) * scale;
            }
            else
            {
                fontLocation = "fonts/FontAwesome.otf";
                if (!relativeTextSize.HasValue)
                {
                    relativeTextSize = 45;
                }
                fontSize = (int)((relativeTextSize * scale)).Value;
                // FontAwesome defaults to size 45 and ignores relativeTextY. The baseline sits 2
                // units above the size, so at density 2 the font size is 90 and the baseline is
                // 86.
                yStart = (relativeTextSize.Value - 2) * scale;
            }
            paint.TextSize = fontSize;

            using (var typeface = Typeface.CreateFromAsset(Application.Context.Assets, fontLocation))
            {
                paint.SetTypeface(typeface);
            }

            canvas.DrawText(unicodeChar, xStart, yStart, paint);


            return new Android.Graphics.Drawables.BitmapDrawable(Application.Context.Resources, convertedDrawable);
        }
    }
}
