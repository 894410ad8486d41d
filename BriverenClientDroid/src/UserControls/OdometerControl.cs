/*
 * Provides an odometer widget with a view mode and an edit mode. In view mode a digits view shows
 * the value, and plus and minus buttons step it by whole units. Tapping the digits view copies the
 * rounded value into a text box and switches to edit mode. There, OK or loss of focus parses,
 * clamps and stores the typed text, while Cancel restores the text captured on entry. Saving or
 * stepping raises OdometerValueChange with the clamped value; setting OdometerValue directly does
 * not.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System.Globalization;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;

namespace Briveren.Client.Droid.UserControls
{
    public class OdometerControl : LinearLayout
    {
        public delegate void OdometerValueChangeHandler(double odometerValue);

        public event OdometerValueChangeHandler OdometerValueChange;

        #region Fields

        private bool isInEditMode;

        private string odometerValueBeforeTextEditation;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The value lives only in the digits view. This property has no backing field and does not
        /// clamp, so assigning it bypasses the limits and raises no event.
        /// </summary>
        public double OdometerValue
        {
            get { return this.odometerView1.OdometerValue; }
            set
            {
                this.odometerView1.OdometerValue = value;
            }
        }

        /// <summary>
        /// Bounds used by SaveOdometerValue and the plus and minus buttons; the constructor sets
        /// them to 0 and 9999999.9.
        /// </summary>
        public double OdometerMinValueLimit { get; set; }
        public double OdometerMaxValueLimit { get; set; }

        /// <summary>
        /// Setting true hides the view layout and shows the edit layout, and false does the
        /// reverse, so exactly one of the two is visible after any assignment.
        /// </summary>
        public bool IsInEditMode
        {
            get { return this.isInEditMode; }
            set
            {
                if (value)
                {
                    this.ViewModeLinearLayout.Visibility = ViewStates.Gone;
                    this.EditModeLinearLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    this.ViewModeLinearLayout.Visibility = ViewStates.Visible;
                    this.EditModeLinearLayout.Visibility = ViewStates.Gone;
                }
                this.isInEditMode = value;
            }
        }

        /// <summary>
        /// Each child accessor calls FindViewById on every use rather than caching, so it returns
        /// null until the layout has been inflated into this control.
        /// </summary>
        private OdometerDigitsControl odometerView1
        {
            get { return this.FindViewById<OdometerDigitsControl>(Resource.Id.OdometerView1); }
        }

        private Button btnOdometerMinus
        {
            get { return this.FindViewById<Button>(Resource.Id.OdometerMinusButton); }
        }

        private Button btnOdometerPlus
        {
            get { return this.FindViewById<Button>(Resource.Id.OdometerPlusButton); }
        }

        private EditText odometerValueEditText
        {
            get { return this.FindViewById<EditText>(Resource.Id.OdometerValueEditText); }
        }

        internal LinearLayout ViewModeLinearLayout
        {
            get { return this.FindViewById<LinearLayout>(Resource.Id.ViewModeLinearLayout); }
        }

        internal LinearLayout EditModeLinearLayout
        {
            get { return this.FindViewById<LinearLayout>(Resource.Id.EditModeLinearLayout); }
        }

        internal Button OkOdometerButton
        {
            get { return this.FindViewById<Button>(Resource.Id.OdometerEditOkButton); }
        }

        internal Button CancelOdometerButton
        {
            get { return this.FindViewById<Button>(Resource.Id.OdometerEditCancelButton); }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Inflating into this must come before the handler wiring, because the child lookups below
        /// find nothing until then.
        /// </summary>
        public OdometerControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.OdometerUserControl, this);

            this.OdometerMinValueLimit = 0;
            this.OdometerMaxValueLimit = 9999999.9;

            this.btnOdometerMinus.Click += this.btnOdometerMinus_Click;
            this.btnOdometerPlus.Click += this.btnOdometerPlus_Click;
            this.odometerView1.Click += this.odometerView1_Click;
            this.odometerValueEditText.FocusChange += this.odometerValueEditText_FocusChange;
            this.OkOdometerButton.Click += this.OkOdometerButton_Click;
            this.CancelOdometerButton.Click += this.CancelOdometerButton_Click;
        }

        protected OdometerControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region Event handlers

        private void OkOdometerButton_Click(object sender, EventArgs e)
        {
            this.SaveOdometerValue();
        }

        /// <summary>
        /// Cancel restores the text captured when edit mode was entered and leaves OdometerValue
        /// untouched, so no change event is raised.
        /// </summary>
        private void CancelOdometerButton_Click(object sender, EventArgs e)
        {
            this.odometerValueEditText.Text = this.odometerValueBeforeTextEditation;

            var imm = (InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(this.odometerValueEditText.WindowToken, 0);

            this.IsInEditMode = false;
        }

        #endregion Event handlers

        /// <summary>
        /// Leaving the text box commits the entry just as OK does, so tapping elsewhere saves the
        /// typed value instead of discarding it.
        /// </summary>
        private void odometerValueEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                this.SaveOdometerValue();
            }
        }

        /// <summary>
        /// Commits the edit text: hides the keyboard, leaves edit mode, parses, clamps and stores
        /// the value, then notifies subscribers even when the value did not change.
        /// </summary>
        public void SaveOdometerValue()
        {
            var imm = (InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(this.odometerValueEditText.WindowToken, 0);

            this.IsInEditMode = false;

            // An empty or blank box is treated as 0, which is then clamped to the minimum.
            if (string.IsNullOrWhiteSpace(this.odometerValueEditText.Text))
            {
                this.odometerValueEditText.Text = "0";
            }

            double odometerDoubleValue = 0;
            // A comma becomes a period so both decimal separators parse under the invariant
            // culture, e.g. "1234,5" gives 1234.5. AllowDecimalPoint permits no sign, whitespace
            // or grouping, so "-5" or "1.234,5" fail to parse and leave 0.
            double.TryParse(this.odometerValueEditText.Text.Replace(",", "."), NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out odometerDoubleValue);

            // Clamping example with the default limits: 12345678 becomes 9999999.9, and a failed
            // parse that left 0 stays 0.
            if (odometerDoubleValue < this.OdometerMinValueLimit)
            {
                odometerDoubleValue = this.OdometerMinValueLimit;
            }
            else if (odometerDoubleValue > this.OdometerMaxValueLimit)
            {
                odometerDoubleValue = this.OdometerMaxValueLimit;
            }

            this.OdometerValue = odometerDoubleValue;

            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = this.OdometerValueChange;
            if (handler != null)
            {
                handler(odometerDoubleValue);
            }
        }

        private void odometerView1_Click(object sender, EventArgs e)
        {
            // ToString uses the current culture, so the text may contain a comma, which
            // SaveOdometerValue converts back. Example: 1234.56 is shown as 1234.6, and that text
            // is kept for Cancel.
            this.odometerValueEditText.Text = Math.Round(this.OdometerValue, 1).ToString();
            this.odometerValueBeforeTextEditation = this.odometerValueEditText.Text;

            this.IsInEditMode = true;
            // Focus, caret at the end, then an implicit keyboard request, so the user can edit at
            // once by appending or deleting digits.
            this.odometerValueEditText.RequestFocus();
            this.odometerValueEditText.SetSelection(this.odometerValueEditText.Text.Length);
            var inputMethodManager = (InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.ShowSoftInput(this.odometerValueEditText, ShowFlags.Implicit);
        }

        private void btnOdometerPlus_Click(object sender, EventArgs e)
        {
            // Rounding to one decimal before flooring keeps 1234.99999 from dropping to 1234.
            // 1234.56 rounds to 1234.6, floors to 1234 and steps to 1235, while 9999999.5 steps to
            // 10000000 and is clamped to 9999999.9.
            var newOdometerValue = Math.Floor(Math.Round(this.OdometerValue, 1)) + 1;

            if (newOdometerValue > this.OdometerMaxValueLimit)
            {
                newOdometerValue = this.OdometerMaxValueLimit;
            }

            this.OdometerValue = newOdometerValue;

            var handler = this.OdometerValueChange;
            if (handler != null)
            {
                handler(newOdometerValue);
            }

            this.SetPlusButtonAvailability();
        }

        private void btnOdometerMinus_Click(object sender, EventArgs e)
        {
            // Mirror of the plus step: 1234.56 rounds to 1234.6, ceilings to 1235 and steps to
            // 1234. 1234.0 steps to 1233, and 0.0 steps to -1, which is clamped to 0.
            var newOdometerValue = Math.Ceiling(Math.Round(this.OdometerValue, 1)) - 1;

            if (newOdometerValue < this.OdometerMinValueLimit)
            {
                newOdometerValue = this.OdometerMinValueLimit;
            }

            this.OdometerValue = newOdometerValue;

            var handler = this.OdometerValueChange;
            if (handler != null)
            {
                handler(newOdometerValue);
            }

            this.SetMinusButtonAvailability();
        }

        private void SetMinusButtonAvailability()
        {
        }

        private void SetPlusButtonAvailability()
        {
        }
    }
}
