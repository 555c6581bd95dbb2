/*
 * Debug-only assertion reporting for the flow ribbon. A failed check is either written to the
 * trace listeners or shown in a message box, and the severity decides the caption and icon. The
 * static UsingAssertDialog switch picks between the two outputs for every caller.
 */
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Diagnostics;
using Autodesk.Windows;

namespace Autodesk.Ribbon.FlowRibbon
{
	public sealed class FlowAssertUtil
	{
		// The following string constants should be the same except for the
		// translation.
		static string debugWarning = Module.Resources["Assert_DebugWarning"].ToString();
		static string debugError = Module.Resources["Assert_DebugError"].ToString();

		/// <summary>
		/// Shared switch that Assert checks on every failure; when it is false, messages go to
		/// Trace instead of a dialog.
		/// </summary>
		static bool bUsingAssertDialog = true;

		public static bool UsingAssertDialog
		{
			get { return bUsingAssertDialog; }
			set { bUsingAssertDialog = value; }
		}

		/// <summary>
		/// Because of Conditional, calls compiled without DEBUG are removed entirely, so their
		/// arguments are never evaluated either.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert ( bool condition, FlowFailureType type, string message )
		{
			if ( condition )
			{
				return;
			}

			if ( UsingAssertDialog == false )
			{
				Trace.WriteLine(message);
				return;
			}

			// Only Critical gets the error caption and icon; every other FlowFailureType falls
			// through to the warning dialog.
			if ( type == FlowFailureType.Critical )
			{
				MessageBox.Show(message, debugError, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			MessageBox.Show(message, debugWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		[Conditional("DEBUG")]
		public static void Fail ( FlowFailureType type, string message )
		{
		}

		/// <summary>
		/// A call is kept if the calling code defines either DEBUG or TRACE.
		/// </summary>
		[Conditional("DEBUG"), Conditional("TRACE")]
		public static void WriteLine (string message)
		{
			Trace.WriteLine(message);
		}
	}
}
