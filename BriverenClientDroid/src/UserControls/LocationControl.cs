/*
 * Lets the user set a location in one of two ways: typing the name of a saved place, with
 * autocomplete over the repository's places, or asking for the device position through a token in
 * the shared TrackPositionTaskManager. The position button creates a token tagged with
 * DestinationType and a track or track group id, then starts acquisition. Results come back
 * through static manager events that every instance receives. Each handler therefore filters by
 * its own token id and destination type, stores the result and posts Refresh to the UI thread.
 * OnDestroy releases the token and unhooks those events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Data.General;
using Briveren.Web;

namespace Briveren.Client.Droid.UserControls
{
    public class LocationControl : PausableControlBase
    {
        #region Properties
        /// <summary>
        /// Id of the manager token for this control's position request; it is null until the
        /// position button is pressed or a caller sets it.
        /// </summary>
        public Guid? TaskTokenId { get; set; }

        /// <summary>
        /// Looked up in the manager on every read, so it can be null even while TaskTokenId has a
        /// value; the event handlers check for that case.
        /// </summary>
        public PositionTaskTrackToken TaskToken
        {
            get
            {
                if (!TaskTokenId.HasValue)
                    return null;

                return trackPositionTaskManager.GetToken (TaskTokenId.Value);
            }
        }

        /// <summary>
        /// When false, the first focus of the address field does not open the place list, and only
        /// later focuses do.
        /// </summary>
        private bool openAutocompleteOnFirstFocus = true;
        public bool OpenAutocompleteOnFirstFocus
        {
            get { return openAutocompleteOnFirstFocus; }
            set { openAutocompleteOnFirstFocus = value; }
        }

        private Guid? trackGroupId;
        public Guid? TrackGroupId
        {
            get
            {
                return trackGroupId;
            }
            // The current token, if there is one, gets the same value, so the control and its
            // token agree.
            set
            {
                trackGroupId = value;

                if (TaskToken != null)
                    TaskToken.TrackGroupId = value;
            }
        }

        private int? trackId;
        public int? TrackId
        {
            get
            {
                return trackId;
            }
            // Works like TrackGroupId: the current token, if there is one, is updated as well.
            set
            {
                trackId = value;

                if (TaskToken != null)
                    TaskToken.TrackId = value;
            }
        }

        // Only get a CustomAddress if the user has entered one himself.
        // If that's the case it will always be visible in the UI, so
        // if it's not entered get from the geocoding of Place or ReverseGeocoding.
        public String CustomAddress
        {
            // Example: with Place named Office, the field reading Office returns null, while the
            // field reading Office 2 returns Office 2. Text equal to the reverse-geocoded long
            // address likewise returns null.
            get
            {
                // If custom address is the same as Place or ReverseGeocoding, don't return
                if (this.Place != null && this.CustomAddressEditText.Text == Place.Name)
                    return null;
                else if (this.ReverseGeocoding != null && this.CustomAddressEditText.Text == ReverseGeocoding.LongAddress)
                    return null;
                else
                    return this.CustomAddressEditText.Text;
            }
            set
            {
                this.CustomAddressEditText.Text = value;
            }
        }

        /// <summary>
        /// Place and Position are set by typing a matching name and by the position handler, and
        /// ReverseGeocoding by the geocoding handler; Refresh reads all three.
        /// </summary>
        public Place Place { get; set; }
        public Position Position { get; set; }
        public ReverseGeoCodingResult ReverseGeocoding { get; set; }

        private PositionTaskType destinationType;
        public PositionTaskType DestinationType
        {
            get { return destinationType; }
            set
            {
                // The new value is stored before Refresh runs, so the hint text follows the new
                // type.
                destinationType = value;
                Refresh ();
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// The control keeps no manager of its own; every token call goes to the app-wide instance.
        /// </summary>
        private TrackPositionTaskManager trackPositionTaskManager
        {
            get
            {
                return AppEnvironmentService.Instance.TrackPositionTaskManager;
            }
        }
        #endregion

        #region Layout widgets
        /// <summary>
        /// This and the widget properties below call FindViewById on each access instead of caching
        /// the view.
        /// </summary>
        private AutoCompleteTextView CustomAddressEditText
        {
            get
            {
                return FindViewById<AutoCompleteTextView> (Resource.Id.customAddressEditText);
            }
        }

        private Button GetPositionButton
        {
            get
            {
                return FindViewById<Button> (Resource.Id.getPositionButton);
            }
        }

        private RelativeLayout PositionLayout
        {
            get
            {
                return FindViewById<RelativeLayout> (Resource.Id.positionLayout);
            }
        }

        private Button CancelPositionButton
        {
            get
            {
                return FindViewById<Button> (Resource.Id.cancelPositionButton);
            }
        }

        private LinearLayout GeocodedPositionLayout
        {
            get
            {
                return FindViewById<LinearLayout> (Resource.Id.geocodedPositionLayout);
            }
        }

        private TextView AddressTextView
        {
            get
            {
                return FindViewById<TextView> (Resource.Id.addressTextView);
            }
        }

        private RelativeLayout PlacePositionLayout
        {
            get
            {
                return FindViewById<RelativeLayout> (Resource.Id.placePositionLayout);
            }
        }

        private PlaceControl PlaceControl
        {
            get
            {
                return this.FindViewById<PlaceControl> (Resource.Id.placeControl);
            }
        }        
        #endregion

        /// <summary>
        /// Filled by InitAutoComplete. It stays null when the repository has no places or is not
        /// ready, which turns off both the dropdown on focus and name matching while typing.
        /// </summary>
        private Place[] availablePlaces = null;
        /// <summary>
        /// Set by every TextChanged event. Refresh fills the field automatically only while this is
        /// false or the field is empty.
        /// </summary>
        private bool userHasEnteredAddress = false;
        /// <summary>
        /// Becomes true after the first focus that happens while places are available; it is read
        /// together with OpenAutocompleteOnFirstFocus.
        /// </summary>
        private bool wasFocused = false;

        #region Constructor and layout
        public LocationControl (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.LocationControl, this);

            // Edit text events
            this.CustomAddressEditText.FocusChange += CustomAddressEditText_FocusChange;
            this.CustomAddressEditText.TextChanged += CustomAddressEditText_TextChanged;
            this.CustomAddressEditText.EditorAction += CustomAddressEditText_EditorAction;

            // Hook up get position button event
            this.GetPositionButton.Click += GetPositionButton_Click;

            // Hook up cancel position button
            this.CancelPositionButton.Click += CancelPositionButton_Click;

            // Loads the glyph font from assets and sets the button text to a single code point of
            // that font, so the button shows an icon.
            using (Typeface glyphFont = Typeface.CreateFromAsset (context.Assets, "fonts/glyphicons.otf"))
            {
                this.GetPositionButton.Typeface = glyphFont;
                this.GetPositionButton.Text = "\uE170";
            }

            // These events are static: the manager keeps calling this control until OnDestroy
            // unsubscribes, and every instance receives every token's events.
            Briveren.Client.Services.Core.TrackPositionTaskManager.OnPositionTaskCompleted += TrackPositionTaskManager_OnPositionAcquired;
            Briveren.Client.Services.Core.TrackPositionTaskManager.OnReverseGeocodingUpdated += TrackPositionTaskManager_OnReverseGeocodingUpdated;

            InitAutoComplete ();
            // With no Position yet, this first Refresh shows the position button, hides the
            // position layout and sets the hint.
            Refresh ();
        }

        protected LocationControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }
        #endregion

        private String GetCustomAddressHintText()
        {
            // Picks the hint for the empty address field from DestinationType; any other type
            // gives no hint.
            switch (DestinationType)
            {
            case PositionTaskType.From:
                return Context.GetString (Resource.String.FromPlaceOrAddress);
            case PositionTaskType.To:
                return Context.GetString (Resource.String.FromPlaceOrAddress);
            case PositionTaskType.WaypointGroup:
                return Context.GetString (Resource.String.WaypointPlaceOrAddress);
            case PositionTaskType.CurrentGroup:
                return Context.GetString (Resource.String.MyTrackPlaceOrAddress);
            default:
                return null;
            }
        }

        #region Events
        private void CustomAddressEditText_FocusChange (object sender, View.FocusChangeEventArgs e)
        {
            // Ignores focus changes while the hosting activity's window is not focused. Context
            // must be an Activity here, or the as-cast yields null and this line throws.
            if (!(Context as Activity).HasWindowFocus)
                return;

            // Always call ShowDropDown if focused
            if (CustomAddressEditText.HasFocus && availablePlaces != null)
            {
                // Example: with OpenAutocompleteOnFirstFocus false, the first focus only sets
                // wasFocused, and the second focus opens the list.
                if (OpenAutocompleteOnFirstFocus || 
                    (!OpenAutocompleteOnFirstFocus && wasFocused == true))
                    CustomAddressEditText.ShowDropDown ();

                wasFocused = true;
            }
        }

        private void InitAutoComplete ()
        {
            string[] arr = null;
            IEnumerable<Place> places = null;

            // If the repository database is not ready, the method returns early, leaving no
            // adapter and availablePlaces null.
            try
            {
                places = BriverenRepositoryService.GetAvailablePlaces ();
            }
            catch (DbNotInitializedException)
            {
                // It's right after signup, probably, not a real problem
                return;
            }

            if (places != null && places.Count () > 0)
            {
                // The adapter rows are place names in the same order as availablePlaces.
                arr = places.Select (p => p.Name).ToArray ();

                availablePlaces = places.ToArray ();
            }

            if (arr != null && arr.Length > 0)
            {
                ArrayAdapter <string> adapter = new ArrayAdapter<string> (this.Context,
                                                                       Android.Resource.Layout.SimpleDropDownItem1Line,
                                                                       arr);

                CustomAddressEditText.Adapter = adapter;

                CustomAddressEditText.Threshold = 0;
            }
        }

        void CancelPositionButton_Click (object sender, EventArgs e)
        {
            // Drops any running token first, then resets the UI directly instead of calling
            // Refresh.
            CancelTaskIfRunning ();

            PositionLayout.Visibility = ViewStates.Gone;
            GetPositionButton.Visibility = ViewStates.Visible;
            GetPositionButton.Enabled = true;
            // Text is cleared only if it still holds the auto-filled address or the trimmed place
            // name, so an address the user typed is kept.
            if (this.ReverseGeocoding != null && this.CustomAddressEditText.Text == ReverseGeocoding.LongAddress)
                this.CustomAddressEditText.Text = String.Empty;

            if (this.Place != null && this.Place.Name.Trim() == this.CustomAddressEditText.Text)
                this.CustomAddressEditText.Text = String.Empty;

            // All three results are cleared together, so a later Refresh sees no position and
            // shows the position button.
            this.Position = null;
            this.Place = null;
            this.ReverseGeocoding = null;

            CustomAddressEditText.Hint = GetCustomAddressHintText ();
        }

        void CustomAddressEditText_EditorAction (object sender, TextView.EditorActionEventArgs e)
        {
            // Search or Done from the soft keyboard, or a hardware Enter key-down, closes the
            // keyboard.
            if ((e.ActionId == ImeAction.Search || e.ActionId == ImeAction.Done ||
               (e.Event != null && e.Event.Action == Android.Views.KeyEventActions.Down && e.Event.KeyCode == Keycode.Enter)))
            {
                using (var service = (InputMethodManager) Context.GetSystemService (Context.InputMethodService))
                {
                    service.HideSoftInputFromWindow (CustomAddressEditText.WindowToken, HideSoftInputFlags.NotAlways);
                }
            }
        }

        void CustomAddressEditText_TextChanged (object sender, Android.Text.TextChangedEventArgs e)
        {
            // Every text change counts as user input. Refresh detaches this handler while it
            // writes the field, so its own writes do not set this flag or rerun matching.
            userHasEnteredAddress = true;

            Place updPlace = null;
            if (availablePlaces != null && availablePlaces.Length > 0)
            {
                // Matches the whole text case-insensitively; if several places share a name, the
                // last one in the array wins.
                foreach (Place place in availablePlaces)
                {
                    if (place.Name.ToLower() == CustomAddressEditText.Text.ToLower())
                        updPlace = place;
                }
            }

            // Acts only when the matched place changes. Example: typing Offic and then Office,
            // with a place named office, sets Place and its Position on the last keystroke, and
            // Refresh shows the place layout. Typing Offices next clears both, and the position
            // button returns. With no match before and none now, a GPS Position stays.
            if((Place == null && updPlace != null) ||
               (Place != null && updPlace == null) ||
               (Place != null && updPlace != null && Place != updPlace))
            {
                this.Place = updPlace;
            
                if (updPlace != null)
                    Position = updPlace.Position;
                else
                    Position = null;

                this.Refresh ();
            }
        }

        /// <summary>
        /// Chooses what to show from Position, Place and ReverseGeocoding. No Position shows the
        /// position button. Position with a Place shows the place layout. Position with reverse
        /// geocoding shows that address. Position alone shows raw coordinates. The address field is
        /// written only while the user has not typed or the field is empty, and the hint switches
        /// to the searching text while the token has a LocationTask.
        /// </summary>
        public void Refresh ()
        {
            if (Position != null)
            {
                // Position
                PositionLayout.Visibility = ViewStates.Visible;

                GetPositionButton.Visibility = ViewStates.Gone;

                if (Place != null)
                {
                    GeocodedPositionLayout.Visibility = ViewStates.Gone;

                    // Place position
                    PlacePositionLayout.Visibility = ViewStates.Visible;

                    // Only override address if the user hasn't typed anything
                    if (this.userHasEnteredAddress == false || this.CustomAddressEditText.Text.Length == 0)
                    {
                        if (!String.IsNullOrEmpty (CustomAddress))
                        {
                            // Each automatic write detaches TextChanged so it neither counts as
                            // user input nor reruns place matching. It then resets
                            // userHasEnteredAddress and reattaches the handler.
                            this.CustomAddressEditText.TextChanged -= CustomAddressEditText_TextChanged;
                            this.CustomAddressEditText.Text = this.CustomAddress;
                            userHasEnteredAddress = false;
                            this.CustomAddressEditText.TextChanged += CustomAddressEditText_TextChanged;
                        }
                        else if (this.ReverseGeocoding != null)
                        {
                            this.CustomAddressEditText.TextChanged -= CustomAddressEditText_TextChanged;
                            this.CustomAddressEditText.Text = this.ReverseGeocoding.LongAddress;
                            userHasEnteredAddress = false;
                            this.CustomAddressEditText.TextChanged += CustomAddressEditText_TextChanged;
                        }
                    }

                    PlaceControl.Place = Place;
                }
                else if (ReverseGeocoding == null)
                {
                    GeocodedPositionLayout.Visibility = ViewStates.Visible;

                    // Coordinates position
                    PlacePositionLayout.Visibility = ViewStates.Gone;

                    String addressString = Context.GetString (Resource.String.NoPlaceFound) + " ";
                    // With neither a place nor a geocoded address, the raw coordinates follow the
                    // no-place text.
                    addressString += SpaceExtensions.GetLatLonString (Position.X, Position.Y, "{0}, {1}");

                    AddressTextView.Text = addressString;
                }
                else
                {
                    GeocodedPositionLayout.Visibility = ViewStates.Visible;

                    // Coordinates position
                    PlacePositionLayout.Visibility = ViewStates.Gone;

                    // Only override address if the user hasn't typed anything
                    if (this.userHasEnteredAddress == false || this.CustomAddressEditText.Text.Length == 0)
                    {
                        this.CustomAddressEditText.TextChanged -= CustomAddressEditText_TextChanged;
                        this.CustomAddressEditText.Text = this.ReverseGeocoding.LongAddress;
                        userHasEnteredAddress = false;
                        this.CustomAddressEditText.TextChanged += CustomAddressEditText_TextChanged;
                    }

                    AddressTextView.Text = String.Format (Context.GetString (Resource.String.GeocodedPlace), 
                                                          ReverseGeocoding.LongAddress);
                }
            }
            else
            {
                PositionLayout.Visibility = ViewStates.Gone;

                GetPositionButton.Visibility = ViewStates.Visible;
                GetPositionButton.Enabled = true;
            }

            // Set custom address hint text
            if (TaskToken != null && TaskToken.LocationTask != null)
            {
                // We are currently acquiring a position
                CustomAddressEditText.Hint = Context.GetString (Resource.String.TryingToFindPosition);
            }
            else
            {
                this.CustomAddressEditText.Hint = GetCustomAddressHintText ();
            }
        }

        /// <summary>
        /// Starts a fresh position request. It clears the current result and replaces any token
        /// with a new one for DestinationType. The new token is tagged with the track group id for
        /// group types or the track id otherwise, and the manager is asked to acquire a position.
        /// Results arrive later through the static events.
        /// </summary>
        void GetPositionButton_Click (object sender, EventArgs e)
        {
            CancelTaskIfRunning ();

            GetPositionButton.Enabled = false;

            // A field that holds the matched place name is cleared, while other typed text is
            // kept.
            if (this.Place != null && this.CustomAddressEditText.Text == Place.Name)
                this.CustomAddressEditText.Text = String.Empty;

            Position = null;
            Place = null;
            ReverseGeocoding = null;

            if (TaskToken != null)
            {
                trackPositionTaskManager.RemoveToken (TaskToken.TokenId);
            }

            // TaskToken is read from the manager by this new id, so the lines below change the
            // token just created.
            TaskTokenId = trackPositionTaskManager.AddNewToken (DestinationType);

            if (destinationType == PositionTaskType.CurrentGroup || destinationType == PositionTaskType.WaypointGroup)
                // Set TrackGroupId in token
                TaskToken.TrackGroupId = TrackGroupId;
            else
                TaskToken.TrackId = TrackId;

            this.trackPositionTaskManager.TryToAcquirePosition (TaskTokenId.Value);

            // Show toast that we are trying to find position
            Toast.MakeText (
                Context,
                Context.GetString (Resource.String.TryingToFindPosition),
                ToastLength.Short).Show ();

            // Refresh shows the searching hint while the new token has a LocationTask.
            Refresh ();
        }

        /// <summary>
        /// The manager raises this for any token, and only this control's token with a matching
        /// destination type is used. Fields are set on the calling thread, and only the redraw is
        /// posted to the base activity's UI thread. If there is no base activity, the screen is not
        /// refreshed.
        /// </summary>
        void TrackPositionTaskManager_OnReverseGeocodingUpdated (Guid tokenId)
        {
            if (tokenId == this.TaskTokenId)
            {
                if (TaskToken == null)
                    // This happens when "Save" is pressed
                    return;
                
                if (TaskToken.PositionTaskType == DestinationType)
                {
                    this.ReverseGeocoding = TaskToken.ReverseGeocoding; 

                    Activity act = AuthorizedActivityBase.BaseActivity;
                    if (act != null)
                    {
                        act.RunOnUiThread (() =>
                            {
                                Refresh ();
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same filtering as the reverse geocoding handler. A non-null position is matched
        /// to a saved place by its coordinates through TryMatchPlace, so Refresh can show a known
        /// place.
        /// </summary>
        void TrackPositionTaskManager_OnPositionAcquired (Guid tokenId)
        {
            if (tokenId == this.TaskTokenId)
            {
                if (TaskToken == null)
                    // This happens when "Save" is pressed
                    return;
                
                if (TaskToken.PositionTaskType == DestinationType)
                {
                    this.Position = TaskToken.Position;

                    if (this.Position != null)
                        this.Place = BriverenRepositoryService.TryMatchPlace(this.Position.X, this.Position.Y);
                    else
                        this.Place = null;

                    Activity act = AuthorizedActivityBase.BaseActivity;
                    if (act != null)
                    {
                        act.RunOnUiThread (() =>
                            {
                                Refresh ();
                            });
                    }
                }
            }
        }
        #endregion

        #region IContextPausable implementationOBS
        protected override void OnPause ()
        {
        }

        protected override void OnResume ()
        {
        }
        #endregion

        /// <summary>
        /// Runs the base cleanup, releases the token and unhooks the static events; without the
        /// unhooking the manager would keep calling this control.
        /// </summary>
        protected override void OnDestroy ()
        {
            base.OnDestroy ();

            if (this.TaskToken != null)
            {
                // A token with neither a track id nor a track group id belongs only to this
                // control and is removed outright; any other token is removed only if its task has
                // completed.
                if (this.TaskToken.TrackId == null && this.TaskToken.TrackGroupId == null)
                    // A personal token created from scratch
                    trackPositionTaskManager.RemoveToken (this.TaskToken.TokenId);
                else
                    // We should not remove the token, because it will be reused
                    trackPositionTaskManager.RemoveTokenIfCompleted (this.TaskToken.TokenId);
            }

            // Unhook events and clean up
            Briveren.Client.Services.Core.TrackPositionTaskManager.OnPositionTaskCompleted -= TrackPositionTaskManager_OnPositionAcquired;
            Briveren.Client.Services.Core.TrackPositionTaskManager.OnReverseGeocodingUpdated -= TrackPositionTaskManager_OnReverseGeocodingUpdated;
        }

        /// <summary>
        /// Removes the current token whether or not its task is still running, and leaves
        /// TaskTokenId unchanged.
        /// </summary>
        private void CancelTaskIfRunning ()
        {
            if (TaskToken != null)
            {
                trackPositionTaskManager.RemoveToken (this.TaskToken.TokenId);
            }
        }
    }
}
