using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using bookutility;
using System.Windows.Media.Imaging;

namespace WinphoneReader
{
	public partial class App : Application
	{
		// public global data

		public BitmapImage BookStatNew = null;
		public BitmapImage BookStatRead = null;
		public BitmapImage BookStatUpdating = null;

		// Default style for elements on each page.
		public SolidColorBrush BackgroundBrush = new SolidColorBrush(Colors.Black);
		public SolidColorBrush ForegroundBrush = new SolidColorBrush(Colors.White);

		/// <summary>
		/// Null until Application_Launching runs. Pages call Show and Close on it, so it must be
		/// created before any page handles data.
		/// </summary>
		public PopProgress Pop_Progress = null;

		/// <summary>
		/// Shared by the catalog and content pages. Whichever page is built first creates it
		/// through BookStore, and the other page reuses it.
		/// </summary>
		public IBookReading CurrentReading = null;//正在阅读的资源

		/// <summary>
		/// Loaded in Application_Launching. The content page reads flipOpen from it on every touch
		/// move.
		/// </summary>
		public BookStoreImpl.StoreReadSetting ReadSetting = null;

		/// <summary>
		/// Provides easy access to the root frame of the Phone Application.
		/// </summary>
		/// <returns>The root frame of the Phone Application.</returns>
		public PhoneApplicationFrame RootFrame { get; private set; }

		/// <summary>
		/// Constructor for the Application object.
		/// </summary>
		public App()
		{
			// Global handler for uncaught exceptions.
			UnhandledException += Application_UnhandledException;

			// Standard Silverlight initialization
			InitializeComponent();

			// Phone-specific initialization
			InitializePhoneApplication();

			// Show graphics profiling information while debugging.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// Display the current frame rate counters.
				Application.Current.Host.Settings.EnableFrameRateCounter = true;

				// Disable the application idle detection by setting the UserIdleDetectionMode property of the
				// application's PhoneApplicationService object to Disabled.
				// Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
				// and consume battery power when the user is not using the phone.
				PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
			}
		}

		// Code to execute when the application is launching (eg, from Start)
		// This code will not execute when the application is reactivated
		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
			// prepare app resource

			BookStatNew = new BitmapImage(new Uri("Images/stat_new.png", UriKind.Relative));
			// Application_Activated also calls this method, with e null, when the instance was not
			// preserved. Nothing here may read e, and everything set below must be safe to
			// rebuild.
			BookStatRead = new BitmapImage(new Uri("Images/stat_read.png", UriKind.Relative));
			BookStatUpdating = new BitmapImage(new Uri("Images/stat_update.png", UriKind.Relative));

			BookStore.setOutputDebugInfo(false);
			BookStore.setDefaultInstance();

			Pop_Progress = new PopProgress();

			// Setting book reading style
			ReadSetting = BookStoreImpl.StoreReadSetting.loadStoreReadSetting();
		}

		// Code to execute when the application is activated (brought to foreground)
		// This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			// 从墓碑状态恢复时 Launching 没有运行，资源要同样准备
			if (!e.IsApplicationInstancePreserved)
				Application_Launching(sender, null);
		}

		// Code to execute when the application is deactivated (sent to background)
		// This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
		}

		// Code to execute when the application is closing (eg, user hit Back)
		// This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			// The store is released only on Closing, not on Deactivated, so a backgrounded app
			// keeps it open.
			BookStore.getInstance().uninitialize();
		}

		// Code to execute if a navigation fails
		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// A navigation has failed; break into the debugger
				System.Diagnostics.Debugger.Break();
			}
		}

		// Code to execute on Unhandled Exceptions
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			// e.Handled is never set, so outside the debugger the exception stays unhandled.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				// An unhandled exception has occurred; break into the debugger
				System.Diagnostics.Debugger.Break();
			}
		}

		#region Phone application initialization

		// Avoid double-initialization
		private bool phoneApplicationInitialized = false;

		// Do not add any additional code to this method
		private void InitializePhoneApplication()
		{
			if (phoneApplicationInitialized)
				return;

			// Create the frame but don't set it as RootVisual yet; this allows the splash
			// screen to remain active until the application is ready to render.
			RootFrame = new PhoneApplicationFrame();
			// RootVisual is set on the first navigation, which keeps the splash screen up until
			// then. The handler then detaches itself.
			RootFrame.Navigated += CompleteInitializePhoneApplication;

			// Handle navigation failures
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			// Ensure we don't initialize again
			phoneApplicationInitialized = true;
		}

		// Do not add any additional code to this method
		private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
		{
			// Set the root visual to allow the application to render
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			// Remove this handler since it is no longer needed
			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		#endregion
	}
}
