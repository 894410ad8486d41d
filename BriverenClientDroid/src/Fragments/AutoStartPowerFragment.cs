/*
 * Reads and toggles one account-scoped flag, "IsChargerAutoStartEnabled", in the
 * shared-preferences file named after the account's client id. OnResume shows the stored value
 * (false when missing), and each click flips it and commits it immediately.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using System;

namespace Briveren.Client.Droid.Fragments
{    
 public class AutoStartPowerFragment
     : BriverenFragmentBase
 {
     private ISharedPreferences defaultSharedPreferences;
     private CheckedTextView enabledCheckedTextView;

     public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
  {
      var view = inflater.Inflate(Resource.Layout.AutoStartPowerFragment, container, false);

      enabledCheckedTextView = view.FindViewById<CheckedTextView>(Resource.Id.autoStartCheckBoxTextView);

      enabledCheckedTextView.Click += enabledCheckedTextView_Click;

      return view;
  }

  public override void OnCreate(Bundle savedInstanceState)
  {
   base.OnCreate(savedInstanceState);  
  }

  private void enabledCheckedTextView_Click(object sender, EventArgs e)
  {
      int accountId = AppEnvironmentService.Instance.CurrentSession.AccounClientId;
      using (ISharedPreferences sharedPreferences = Activity.GetSharedPreferences(accountId.ToString(), FileCreationMode.Private))
      {
          var editor = sharedPreferences.Edit();
          // CheckedTextView does not toggle on click, so the state is inverted here before being
          // shown and stored.
          var enabled = !enabledCheckedTextView.Checked;
          enabledCheckedTextView.Checked = enabled;
          editor.PutBoolean("IsChargerAutoStartEnabled", enabled);
          editor.Commit();
      }
  }

  public override void OnResume()
  {
   base.OnResume();

      // The preferences file name comes from AccounClientId, the same name the click handler
      // writes to.
      PrinerenApplication.Current.RefreshAccountIdInAndroidPreferences();
      String accountId = AppEnvironmentService.Instance.CurrentSession.AccounClientId.ToString();
      using (ISharedPreferences sharedPreferences = Activity.GetSharedPreferences(accountId, FileCreationMode.Private))
   {
    var enabled = sharedPreferences.GetBoolean("IsChargerAutoStartEnabled", false);
    enabledCheckedTextView.Checked = enabled;       
   }
  }
 }
}
