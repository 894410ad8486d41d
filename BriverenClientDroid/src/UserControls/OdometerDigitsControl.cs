/*
 * Builds a composite view of eight digit controls from a layout resource and passes one double
 * value to all of them. Initialize inflates the layout into this view, finds each digit by
 * resource id and gives each a power-of-ten exponent from -1 to 6, plus settings they share. The
 * OdometerValue setter then hands the same whole value to every digit. Only the constructor that
 * takes a context and attributes runs Initialize; the JNI-handle constructor leaves the digit
 * fields unset.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Briveren.Client.Droid.UserControls
{
    public class OdometerDigitsControl : LinearLayout
    {
        /// <summary>
        /// Used when the view is created with attributes, such as from XML; this is the path that
        /// inflates and configures the digits.
        /// </summary>
        public OdometerDigitsControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        /// <summary>
        /// Wraps an existing Java peer; it neither inflates the layout nor looks up the digit
        /// controls.
        /// </summary>
        protected OdometerDigitsControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private OdometerDigitControl odometerDigit1M;
        private OdometerDigitControl odometerDigit100k;
        private OdometerDigitControl odometerDigit10k;
        private OdometerDigitControl odometerDigit1k;
        private OdometerDigitControl odometerDigit100;
        private OdometerDigitControl odometerDigit10;
        private OdometerDigitControl odometerDigit1;
        private OdometerDigitControl odometerDigitDot1;
        private TableLayout tableLayout1;
        /// <summary>
        /// Backing field for OdometerValue; it holds the last value set, not one rebuilt from the
        /// digits.
        /// </summary>
        private double odometerValue;

        public double OdometerValue
        {
            get
            {
                return this.odometerValue;
            }

            set
            {
                // Each digit gets the whole value, for example 1234.5, rather than a digit already
                // split out; the exponent set in Initialize marks which place each control stands
                // for.
                this.odometerValue = value;
                this.odometerDigitDot1.OdometerValue = value;
                this.odometerDigit1.OdometerValue = value;
                this.odometerDigit10.OdometerValue = value;
                this.odometerDigit100.OdometerValue = value;
                this.odometerDigit1k.OdometerValue = value;
                this.odometerDigit10k.OdometerValue = value;
                this.odometerDigit100k.OdometerValue = value;
                this.odometerDigit1M.OdometerValue = value;
            }
        }

        private void Initialize()
        {
            Android.Views.LayoutInflater inflater = (Android.Views.LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
            // Inflating with this as root attaches the layout's children to this LinearLayout, so
            // the lookups below must come after this call.
            inflater.Inflate(Resource.Layout.OdometerDigitsControl, this);
            this.odometerDigit1M = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit1M);
            this.odometerDigit100k = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit100k);
            this.odometerDigit10k = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit10k);
            this.odometerDigit1k = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit1k);
            this.odometerDigit100 = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit100);
            this.odometerDigit10 = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit10);
            this.odometerDigit1 = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigit1);
            this.odometerDigitDot1 = this.FindViewById<OdometerDigitControl>(Resource.Id.odometerDigitDot1);
            this.tableLayout1 = this.FindViewById<TableLayout>(Resource.Id.tableLayout1);

            // Exponents follow the field names: -1 for tenths, 0 for ones, up to 6 for millions.
            this.odometerDigitDot1.Exponent = -1;
            this.odometerDigit1.Exponent = 0;
            this.odometerDigit10.Exponent = 1;
            this.odometerDigit100.Exponent = 2;
            this.odometerDigit1k.Exponent = 3;
            this.odometerDigit10k.Exponent = 4;
            this.odometerDigit100k.Exponent = 5;
            this.odometerDigit1M.Exponent = 6;
            
            // Only the tenths digit is marked Inverse, while every digit gets MinimumExponent -1,
            // the lowest exponent in the set.
            this.odometerDigitDot1.Inverse = true;
            this.odometerDigitDot1.MinimumExponent = -1;
            this.odometerDigit1.MinimumExponent = -1;
            this.odometerDigit10.MinimumExponent = -1;
            this.odometerDigit100.MinimumExponent = -1;
            this.odometerDigit1k.MinimumExponent = -1;
            this.odometerDigit10k.MinimumExponent = -1;
            this.odometerDigit100k.MinimumExponent = -1;
            this.odometerDigit1M.MinimumExponent = -1;
        }
    }
}
