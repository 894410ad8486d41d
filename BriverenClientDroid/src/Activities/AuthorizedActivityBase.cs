/*
 * Base activity that keeps each screen tied to a live session, the chosen language and the chosen
 * theme. OnCreate applies the language and theme before the base call and records both, so
 * OnResume can restart the activity by finishing and relaunching its own intent when either
 * setting changed in the meantime. Create, start and resume each check the session and send the
 * user to LoginActivity when there is none. Resume subscribes to session-loss and connection
 * events and pause removes them, so only the foreground activity reacts. Subclasses can observe
 * resume, pause and destroy through three public events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Java.Util;
using Briveren.Client.Localization;
using System.Threading;
using System.Globalization;

namespace Briveren.Client.Droid.Activities
{
    [Activity]
    public class AuthorizedActivityBase : Activity
    {
        /// <summary>
        /// Set on every start and resume, so it refers to the activity that most recently came to
        /// the foreground; it is static and shared by all subclasses.
        /// </summary>
        public static Activity BaseActivity { get; private set; }

        /// <summary>
        /// Subclasses set this before calling base.OnCreate; OnResume copies it into Title when it
        /// is not blank.
        /// </summary>
        protected string activityLabel { get; set; }

        protected PrinerenApplication App
        {
            get { return (PrinerenApplication)ApplicationContext; }
        }

        /// <summary>
        /// True only while the environment service holds a current session. Subclasses check it
        /// after their base calls return, because ValidateAuthorization may already have finished
        /// the activity.
        /// </summary>
        protected bool IsAuthorized
        {
            get
            {
                if (App.AppEnvironmentService.CurrentSession == null)
                    return false;

                return true;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            // The language is applied before the theme and content are set, so resources resolve
            // in the selected locale.
            SetLanguage();
            
            int activityTheme = GetThemeResourceId(App.AppTheme);

            // If the stored theme cannot be applied, fall back to the default style and store that
            // choice in App.AppTheme, so later activities do not fail the same way.
            try
            {
                SetTheme(activityTheme);
            }
            catch
            {
                SetTheme(Resource.Style.Theme_DefaultTheme);
                App.AppTheme = AndroidTheme.Default;
            }

            // Recorded so OnResume can compare it; a mismatch means the theme setting changed
            // while this activity was in the background.
            this.activityTheme = App.AppTheme;

            base.OnCreate(bundle);
            // Runs after base.OnCreate so that Finish and StartActivity act on a created activity.
            ValidateAuthorization();

            // Read after SetLanguage, which may have written the resolved language back to
            // settings, so OnResume compares against the value actually applied.
            this.activityLanguage = Briveren.Client.Services.Core.AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language;
        }

        protected override void OnStart()
        {
            base.OnStart();

            BaseActivity = this;

            ValidateAuthorization();
        }

        protected void CommunicationManager_OnConnectionRefused(bool userTriggered)
        {
            if (userTriggered)
            {
                this.RunOnUiThread(() => Toast.MakeText(this, this.GetString(Resource.String.Syncing_connectionRequired), ToastLength.Short).Show());
            }
        }


        private void CommunicationManager_OnConnectionPrematureDisconnected(bool userTriggered)
        {
            if (userTriggered)
            {
                this.RunOnUiThread(() => Toast.MakeText(this, this.GetString(Resource.String.Syncing_connectionRequired), ToastLength.Short).Show());
            }
        }
                       
        protected override void OnResume()
        {
            base.OnResume();
            BaseActivity = this;
            
            ValidateAuthorization();

            // Restart by finishing and relaunching the same intent when the saved language differs
            // from the one this activity was built with; a saved value of Unknown never triggers a
            // restart.
            if (this.activityLanguage != Briveren.Client.Services.Core.AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language
                    && Briveren.Client.Services.Core.AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language != LanguageEnum.Unknown)
            {
                Intent intent = this.Intent;
                Finish();
                this.StartActivity(intent);
            }

            // The same restart happens when the app theme changed since OnCreate, because a theme
            // only takes effect when set before content is created.
            if (this.activityTheme != App.AppTheme)
            {
                Intent intent = this.Intent;
                Finish();
                this.StartActivity(intent);
            }

            if (!string.IsNullOrWhiteSpace(activityLabel))
                this.Title = activityLabel;

            // Added on each resume and removed in OnPause, which keeps the subscriptions balanced.
            // Removing SessionLost with a new delegate still matches, because delegates compare by
            // target and method.
            App.AppEnvironmentService.OnSessionLost += new Briveren.Client.Services.Core.AppEnvironmentService.OnSessionLostHandler(SessionLost);
            Briveren.Client.Services.Communication.CommunicationManager.OnConnectionRefused += CommunicationManager_OnConnectionRefused;
            Briveren.Client.Services.Communication.CommunicationManager.OnConnectionPrematureDisconnected += CommunicationManager_OnConnectionPrematureDisconnected;
            
            FireAction(OnBaseActivityResume);
        }

        

        protected override void OnPause()
        {
            base.OnPause();

            App.AppEnvironmentService.OnSessionLost -= new Briveren.Client.Services.Core.AppEnvironmentService.OnSessionLostHandler(SessionLost);
            Briveren.Client.Services.Communication.CommunicationManager.OnConnectionRefused -= CommunicationManager_OnConnectionRefused;
            Briveren.Client.Services.Communication.CommunicationManager.OnConnectionPrematureDisconnected -= CommunicationManager_OnConnectionPrematureDisconnected;

            FireAction(OnBaseActivityPause);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Forces a full collection once the activity is torn down, before subclass destroy
            // listeners run.
            GC.Collect(GC.MaxGeneration);

            FireAction(OnBaseActivityDestroy);
        }

        /// <summary>
        /// Walks the view tree depth-first. Each nested ViewGroup is added to viewGroups before its
        /// own children are visited, and each leaf view goes to views; the starting container
        /// itself is not added.
        /// </summary>
        void FillAllSubViews(ViewGroup fromContainer, List<View> views, List<ViewGroup> viewGroups)
        {
            for (int i = 0; i < fromContainer.ChildCount; i++)
            {
                View view = fromContainer.GetChildAt(i);

                if (view is ViewGroup)
                {
                    ViewGroup subViewGroup = (ViewGroup)view;
                    viewGroups.Add(subViewGroup);
                    FillAllSubViews(subViewGroup, views, viewGroups);
                }
                else
                {
                    views.Add(view);
                }
            }
        }

        /// <summary>
        /// Handler for the environment service's session-loss event: opens the login screen and
        /// closes this one.
        /// </summary>
        protected void SessionLost()
        {
            this.StartActivity(typeof(LoginActivity));
            Finish();
        }

        private void ValidateAuthorization()
        {
            if (!IsAuthorized)
            {
                this.StartActivity(typeof(LoginActivity));
                Finish();
            }
        }

        protected Briveren.Data.General.LanguageEnum activityLanguage;

        /// <summary>
        /// Invokes an optional lifecycle event; when it has no subscribers the event is null and
        /// nothing happens.
        /// </summary>
        void FireAction(Action action)
        {
            if (action != null)
                action();
        }

        public event Action OnBaseActivityResume;
        public event Action OnBaseActivityPause;
        public event Action OnBaseActivityDestroy;

        protected Briveren.Client.Droid.Services.AndroidTheme activityTheme;

        /// <summary>
        /// Reapplies the app language, because a system configuration change can reset the resource
        /// locale to the device one.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            SetLanguage();
            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Picks a language in priority order: an explicit argument, then the saved setting, then
        /// the device locale. A code outside the thirteen listed languages becomes English; for
        /// example, with no argument, a saved Unknown and a French device, English is chosen and
        /// then stored.
        /// </summary>
        public static void SetLanguage(LanguageEnum languageParameter = LanguageEnum.Unknown)
        {
            string currentLanguage = string.Empty;
            LanguageEnum language = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.Language;

            if (languageParameter != LanguageEnum.Unknown)
                currentLanguage = languageParameter.GetText();
            else if (language == LanguageEnum.Unknown)
                currentLanguage = Java.Util.Locale.Default.Language;
            else
                currentLanguage = language.GetText();

            if (currentLanguage != LanguageEnum.English.GetText()
                && currentLanguage != LanguageEnum.Danish.GetText()
                && currentLanguage != LanguageEnum.German.GetText()
                && currentLanguage != LanguageEnum.Lithuanian.GetText()
                && currentLanguage != LanguageEnum.Romanian.GetText()
                && currentLanguage != LanguageEnum.Swedish.GetText()
                && currentLanguage != LanguageEnum.Finnish.GetText()
                && currentLanguage != LanguageEnum.Norwegian.GetText()
                && currentLanguage != LanguageEnum.Dutch.GetText()
                && currentLanguage != LanguageEnum.Spanish.GetText()
                && currentLanguage != LanguageEnum.Arabic.GetText()
                && currentLanguage != LanguageEnum.Portuguese.GetText()
                && currentLanguage != LanguageEnum.Estonian.GetText())
            {
                currentLanguage = LanguageEnum.English.GetText();
            }

            var conf = Application.Context.Resources.Configuration.Locale.Language;

            // Nothing changes when the Android resources and i18n.Culture both already use the
            // chosen code.
            if (Briveren.Client.Localization.i18n.Culture != null && conf == currentLanguage && Briveren.Client.Localization.i18n.Culture.TwoLetterISOLanguageName == currentLanguage)
                return;

            Android.Content.Res.Resources res = Application.Context.Resources;
            Android.Content.Res.Configuration conf2 = res.Configuration;
            conf2.Locale = new Locale(currentLanguage);
            Android.Util.DisplayMetrics dm = res.DisplayMetrics;
            // UpdateConfiguration changes the shared application resources, so the new locale
            // applies to every activity created afterwards.
            res.UpdateConfiguration(conf2, dm);

            CultureInfo selectedCulture = CultureInfo.GetCultureInfo(currentLanguage);

            Thread.CurrentThread.CurrentUICulture = selectedCulture;
            Briveren.Client.Localization.i18n.Culture = selectedCulture;

            Briveren.Client.Data.Settings.AppSettings appSettings = Briveren.Client.Services.Core.AppEnvironmentService.Instance.GetAppSettings();
            // Saving the resolved value means OnResume sees a language change only if the user
            // later picks another language.
            appSettings.RegionalSettings.Language = currentLanguage.GetLanguageEnum();
            Briveren.Client.Services.Core.AppEnvironmentService.Instance.PutAppSettings(appSettings);

        }

        /// <summary>
        /// Maps the stored theme to a style resource; any unlisted value falls back to the default
        /// style.
        /// </summary>
        public static int GetThemeResourceId(AndroidTheme theme)
        {
            switch (theme)
            {
                case AndroidTheme.Default:
                    return Resource.Style.Theme_DefaultTheme;
                case AndroidTheme.HoloLight:
                    return Resource.Style.Theme_HoloLight;
                case AndroidTheme.HoloLightDarkActionBar:
                    return Resource.Style.Theme_HoloLight_DarkActionBar;
                case AndroidTheme.HoloDark:
                    return Resource.Style.Theme_HoloDark;
            }

            return Resource.Style.Theme_DefaultTheme;
        }
    }
}
