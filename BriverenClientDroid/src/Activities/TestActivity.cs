/*
 * Provides a test screen with three buttons. Two buttons call the power-connected and
 * power-disconnected receiver handlers directly, with this activity as the context and no system
 * broadcast. The third button plays the default alarm ringtone.
 */
using System;
using Android.App;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Widget;

namespace Briveren.Client.Droid.Activities
{
	[Activity(Label = "TestActivity")]			
	public class TestActivity : Activity
	{		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Test);
			
			var poweronButton = FindViewById<Button> (Resource.Id.poweronButton);
			poweronButton.Click += (a,b) => 
			{	
				// A new receiver is created on each tap, and its handler is called directly.
				PowerConnectedReceiver receiver = new PowerConnectedReceiver();
                receiver.HandlePowerConnected(this);
			};
			
			var poweroffButton = FindViewById<Button> (Resource.Id.poweroffButton);
			poweroffButton.Click += (a,b) => 
			{	
				PowerDisconnectedReceiver receiver = new PowerDisconnectedReceiver();
                receiver.HandlePowerDisconnected(this);
			};

			var soundButton = FindViewById<Button> (Resource.Id.soundButton);
			soundButton.Click += (a,b) => 
			{
                // Any exception while looking up or playing the ringtone is caught and ignored, so
                // the button just does nothing.
                try 
                {                   
                    Android.Net.Uri notification = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
                    Ringtone r = RingtoneManager.GetRingtone(this, notification);
                    r.Play();
                }
                catch (Exception e) 
                {                   
                }
			};		
		}
	}
}
