/*
 * Draws one wheel of a rolling odometer as a bordered box holding a digit. Setting OdometerValue
 * picks the digit at the place chosen by Exponent. Draw then slides that digit up and the next
 * digit in from below, during the last unit of the lower places before a carry. OnSizeChanged
 * sizes the text to the view height and OnMeasure keeps a 0.7 width-to-height ratio. Exponent
 * should be set before OdometerValue, because the digit is taken when the value is assigned.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Briveren.Client.Droid.UserControls
{
	public class OdometerDigitControl : global::Android.Views.View, IDisposable
	{
		#region Private members

		private static readonly float AspectRatio = 0.7F;
		private static readonly int SystemBase = 10;

		/// <summary>
		/// mainDigit is the digit shown at rest; nextDigit is the one that rolls in after it.
		/// </summary>
		private int mainDigit;
		private int nextDigit;
		private float width;
		private float height;
		private int textHeight;
		private RectF backgroundRect;
		private Paint paint;
		/// <summary>
		/// Equal to 10^(Exponent+1); Draw takes the lower-order value modulo this.
		/// </summary>
		private int divider = 1;

		private int exponent;

		/// <summary>
		/// Sets the scale in Draw: the rounded value is multiplied by 10^(MinimumExponent+2) before
		/// the modulo.
		/// </summary>
		private int minimumExponent;

		private string stringValue;
		double odometerValue;

		bool inverse;

		#endregion

		#region Public properties

		public int Exponent
		{
			get
			{
				return exponent;
			}
			set
			{
				exponent = value;
				// Exponent 0 gives 10, Exponent 2 gives 1000, Exponent -1 gives 1.
				divider = (int)Math.Pow(SystemBase, exponent + 1);
			}
		}

		public int MinimumExponent
		{
			get
			{
				return minimumExponent;
			}
			set
			{
				minimumExponent = value;
			}
		}

		public double OdometerValue
		{
			get
			{
				return odometerValue;
			}
			set
			{
				odometerValue = value;

				// The fixed-point string can use ',' or '.' depending on culture, so both are
				// searched for the separator.
				stringValue = odometerValue.ToString("F");

				var pointPosition = stringValue.IndexOfAny(new char [] { ',', '.' });
				if (pointPosition == -1)
					pointPosition = stringValue.Length;

				// Example 1234.56 with the separator at index 4: Exponent 0 picks index 3 ('4'),
				// Exponent 2 picks index 1 ('2'), Exponent -1 picks index 5 ('5').
				var resultingPosition = pointPosition - (exponent > -1 ? exponent + 1 : exponent);
				// A place beyond the string, such as Exponent 3 on 5.00, shows 0, and so does a
				// character that does not parse.
				if (resultingPosition >= 0 && resultingPosition < stringValue.Length)
				{
					var mainDigitStr = stringValue.Substring(resultingPosition, 1);
					if (!int.TryParse(mainDigitStr, out mainDigit))
						mainDigit = 0;
				}
				else
					mainDigit = 0;

				// 9 rolls over to 0.
				nextDigit = (mainDigit + 1) % SystemBase;

				Invalidate();
			}
		}

		public bool Inverse
		{
			get
			{
				return inverse;
			}
			set
			{
				inverse = value;
				Invalidate();
			}
		}

		#endregion

		#region Constructors

		public OdometerDigitControl(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize();
		}

		public OdometerDigitControl(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// This path does not call Initialize, so paint and backgroundRect stay null.
		/// </summary>
		protected OdometerDigitControl(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		#endregion

		#region Private methods

		private void Initialize()
		{
			backgroundRect = new RectF();
			paint = new Paint(PaintFlags.AntiAlias);
			paint.Color = Color.White;
			paint.TextAlign = Paint.Align.Center;
			paint.StrokeWidth = 1f;
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			width = w;
			height = h;

			// Text size equals the view height; the bounds of "8" give the glyph height used to
			// center the digits.
			paint.TextSize = h;
			Rect r = new Rect();
			paint.GetTextBounds("8", 0, 1, r);
			textHeight = Math.Abs(r.Height());

			backgroundRect.Set(0, 0, w, h);
		}

		private void SetColorToForegroundColor()
		{
			if (inverse)
			{
				paint.Color = Color.Black;
			}
			else
			{
				paint.Color = Color.White;
			}
		}

		private void SetColorToBackgroundColor()
		{
			if (inverse)
			{
				paint.Color = Color.White;
			}
			else
			{
				paint.Color = Color.Black;
			}
		}

		#endregion

		#region Overrides

		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);

			// fill with background color
			SetColorToBackgroundColor();
			canvas.DrawRect(backgroundRect, paint);

			// run a border
			SetColorToForegroundColor();
			canvas.DrawLine(backgroundRect.Left, backgroundRect.Top, backgroundRect.Right, backgroundRect.Top, paint);
			canvas.DrawLine(backgroundRect.Right, backgroundRect.Top, backgroundRect.Right, backgroundRect.Bottom, paint);
			canvas.DrawLine(backgroundRect.Right, backgroundRect.Bottom, backgroundRect.Left, backgroundRect.Bottom, paint);
			canvas.DrawLine(backgroundRect.Left, backgroundRect.Bottom, backgroundRect.Left, backgroundRect.Top, paint);

			// calculate and draw
			var currentDivider = Math.Round(odometerValue, 2) * Math.Pow(SystemBase, minimumExponent + 2) % divider;
			var heightOffset = divider - currentDivider;
			double offset = 1.0 - heightOffset;
			if (offset < 0)
				offset = 0;

			// Just one line
			int x = (int)Math.Round((double)width / 2);
			var y = height - (int)Math.Round((height - textHeight) / 2.0);
			var padding = height - y;

			// The next digit is drawn one slot (textHeight + padding) below the main digit, so at
			// offset 0 it lies below the view, and both rise together as offset grows.
			canvas.DrawText(nextDigit.ToString(), x, (float) (y - (textHeight + padding) * offset) + textHeight + padding, paint);
			canvas.DrawText(mainDigit.ToString(), x, (float)(y - (textHeight + padding) * offset), paint);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int wSpecMode = MeasureSpec.GetMode(widthMeasureSpec);
			int wSpecSize = MeasureSpec.GetSize(widthMeasureSpec);
			int hSpecMode = MeasureSpec.GetMode(heightMeasureSpec);
			int hSpecSize = MeasureSpec.GetSize(heightMeasureSpec);

			int measuredWidth = wSpecSize;
			int measuredHeight = hSpecSize;

			// Example spec 70x200: the height for width 70 is 100 < 200, giving 70x100; spec
			// 140x100: that height is 200, so the width is 70 from height 100. If neither fits,
			// the spec sizes are kept and the spec modes are ignored.
			int calculatedHeight = (int)(measuredWidth / AspectRatio);

			//Is the view as wide as its found?
			if (calculatedHeight < hSpecSize)
			{
				measuredHeight = calculatedHeight;
				measuredWidth = (int)(measuredHeight * AspectRatio);
			}
			else
			{
				int calculatedWidth = (int)(measuredHeight * AspectRatio);

				//Is the view as high as its found?
				if (calculatedWidth <= wSpecSize)
				{
					measuredWidth = calculatedWidth;
					measuredHeight = (int)(measuredWidth / AspectRatio);
				}
			}

			//Update measurements
			SetMeasuredDimension(measuredWidth, measuredHeight);
		}

		#endregion

		#region IDisposable implementation

		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			// The RectF and Paint are released and set to null, so a second call skips them; the
			// finalizer passes false and only reaches base.Dispose.
			if (disposing)
			{
				if (backgroundRect != null)
				{
					backgroundRect.Dispose();
					backgroundRect = null;
				}
				if (paint != null)
				{
					paint.Dispose();
					paint = null;
				}
			}
			base.Dispose(disposing);
		}

		~OdometerDigitControl()
		{
			Dispose(false);
		}

		#endregion
	}
}
