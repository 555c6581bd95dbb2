/*
 * Loads a XAML resource dictionary from a pack URI the first time Resources is read, then caches
 * it in a static field. MenuResource looks up Menu entries in it.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace Autodesk.Ribbon.FlowRibbon;

public class Module
{
  public delegate string delegate_FlowStringResource(object key);
  public delegate Menu  delegate_FlowMenuResource(object key);

  private static ResourceDictionary?  mResourceDictionary;

  #region Public Properties...

  public static ResourceDictionary? Resources 
  {
    get {
      // If an earlier load failed, the field is still null, so each later read tries the load
      // again.
      if (mResourceDictionary is null)
      {
        // Only IOException is caught here; other load errors reach the caller.
        try
        {
          mResourceDictionary = (ResourceDictionary)Application.LoadComponent(new System.Uri("/FlowRibbon;component/Resources/StringResource.xaml", System.UriKind.RelativeOrAbsolute));
        }
        catch (IOException) {
          Trace.WriteLine("=Bad");
        }
      }
      // This can be null, so callers must check it, as MenuResource does with ?. and as.
      return mResourceDictionary;
      }
    }

  /// <summary>
  /// Gives the Menu stored under the key in <see cref="Resources"/>.
  /// </summary>
  public static delegate_FlowMenuResource MenuResource { get; } = key => Resources?[key] as Menu;

  #endregion
}
