using System;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// The view model of a dialog: the presenter sets <see cref="RequestClose"/> before the dialog
    /// is navigated to, and hands <see cref="Result"/> back to the caller once it runs.
    /// </summary>
    public interface IDialogAware
    {
        NavigationParameters Result { get; }

        Action RequestClose { get; set; }
    }
}
