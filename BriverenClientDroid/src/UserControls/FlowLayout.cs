/*
 * Arranges child views left to right and wraps to a new row when the next child would pass the
 * available width. OnMeasure measures every visible child, counts the rows and stores one shared
 * row height in a field that OnLayout reads, so layout depends on a measure pass having run first.
 * Each child must carry FlowLayout.LayoutParams, because both passes cast to that type to read the
 * spacing. Children marked Gone take no space in either pass.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Util;

namespace Briveren.Client.Droid.UserControls
{
	public class FlowLayout : ViewGroup
	{
		/// <summary>
		/// Row height written by OnMeasure and read by OnLayout; every row uses this one value, not
		/// the height of its own tallest child.
		/// </summary>
		private int line_height;

		/// <summary>
		/// Holds the gaps left after each child; the base width and height of 0 are never read
		/// here, since OnMeasure gives each child an AtMost spec of the full content width.
		/// </summary>
		public class LayoutParams : ViewGroup.LayoutParams
		{
			public readonly int horizontal_spacing;
			public readonly int vertical_spacing;

			public LayoutParams(int horizontalSpacing, int verticalSpacing) : base(0, 0)
			{
				horizontal_spacing = horizontalSpacing;
				vertical_spacing = verticalSpacing;
			}
		}

		public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected FlowLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec) - PaddingLeft - PaddingRight;
			int height = MeasureSpec.GetSize(heightMeasureSpec) - PaddingTop - PaddingBottom;

			int count = ChildCount;
			int line_height = 0;
			int xpos = PaddingLeft;
			int ypos = PaddingTop;
			int rows = 0;
			int childHeightMeasureSpec;

			// An AtMost parent height is passed on to children as their limit; Exactly and
			// Unspecified both give children an Unspecified height.
			if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
			{
				childHeightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost);
			}
			else
			{
				childHeightMeasureSpec = MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
			}

			for (int i = 0; i < count; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility != ViewStates.Gone)
				{
					var lp = (LayoutParams)child.LayoutParameters;
					child.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), childHeightMeasureSpec);

					int childw = child.MeasuredWidth;
					// The maximum is taken over all children, so one tall child raises the height
					// of every row.
					line_height = Math.Max(line_height, child.MeasuredHeight + lp.vertical_spacing);

					// Example with zero padding, width 300, children 100 wide and spacing 10: xpos
					// goes 0, 110, 220; the third child gives 320 > 300, so it starts a new row.
					if (xpos + childw > width)
					{
						xpos = PaddingLeft;
						rows++;
					}

					xpos += childw + lp.horizontal_spacing;
				}
			}
			// ypos is the top of the last row; adding line_height gives the content height, e.g.
			// PaddingTop 0, 2 wraps, line_height 50 gives 100 + 50 = 150.
			ypos = PaddingTop + rows * line_height;
			this.line_height = line_height;

			// Unspecified takes the content height, AtMost takes the smaller of content and limit,
			// and Exactly keeps the spec size minus padding.
			if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified)
			{
				height = ypos + line_height;
			}
			else if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
			{
				if (ypos + line_height < height)
				{
					height = ypos + line_height;
				}
			}
			SetMeasuredDimension(width, height);
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			// Children added without parameters get a gap of 1 in each direction.
			return new LayoutParams(1, 1);
		}

		/// <summary>
		/// Accepts only FlowLayout.LayoutParams, the type both passes cast each child's parameters
		/// to.
		/// </summary>
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
		    var lp = p as LayoutParams;
		    if (lp != null)
		    {
		        return true;
		    }
		    return false;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int count = ChildCount;
			// Here width is the full span including padding, while OnMeasure compares against the
			// width with padding subtracted.
			int width = r - l;
			int xpos = PaddingLeft;
			int ypos = PaddingTop;

			for (int i = 0; i < count; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility != ViewStates.Gone)
				{
					int childw = child.MeasuredWidth;
					int childh = child.MeasuredHeight;

					var lp = (LayoutParams)child.LayoutParameters;

					if (xpos + childw > width)
					{
						xpos = PaddingLeft;
						// Moves down by the shared row height that OnMeasure stored.
						ypos += line_height;
					}

					child.Layout(xpos, ypos, xpos + childw, ypos + childh);
					xpos += childw + lp.horizontal_spacing;
				}
			}
		}
	}
}
