// Does Android's part and no more: starts MainActivity with an Intent that carries the meeting link
// given as the argument, if any, and runs the main thread. The host prints each page shown, each
// alert and each toast. LIVEMEETINGS_RUN_SECONDS ends the run; without it, it runs until stopped.
using System;
using Android.Content;
using Com.BribeRa.LiveMeetings.Droid;
using Xamarin.Forms.Platform.Android;

var activity = new MainActivity { Intent = new Intent(args.Length > 0 ? args[0] : null) };
activity.PerformCreate(null);
var seconds = Environment.GetEnvironmentVariable("LIVEMEETINGS_RUN_SECONDS");
Host.Run(seconds == null ? TimeSpan.MaxValue : TimeSpan.FromSeconds(double.Parse(seconds)));
