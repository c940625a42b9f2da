/*
 * Adds a "RatsNest" menu to the Grasshopper editor's main menu bar once the editor window is
 * ready. PriorityLoad starts a one-second repeating timer, and each tick checks whether the
 * document editor exists and has a window handle. Once it does, the timer stops and the menu is
 * built on the editor's UI thread, unless an item titled "RatsNest" is already there. Each menu
 * handler reads the preferences from disk and then calls RatsNestFunctions or the preferences
 * dialog.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Timers;
using System.Windows.Forms;
using RatsNest;

/// <summary>
/// Grasshopper plugin that adds RatsNest commands directly to the Grasshopper menu
/// instead of creating separate components
/// </summary>
public class CustomMenuPlugin : GH_AssemblyPriority
{
    /// <summary>
    /// Polls for the editor, and is disposed as soon as the editor is found.
    /// </summary>
    private System.Timers.Timer _timer;

    public override GH_LoadingInstruction PriorityLoad()
    {
        // Wait for Grasshopper to fully initialize before adding menu items
        _timer = new System.Timers.Timer(1000);
        _timer.Elapsed += CheckEditorAndAddMenu;
        // Repeats every second until the editor is ready, rather than trying once.
        _timer.AutoReset = true;
        _timer.Start();
        return GH_LoadingInstruction.Proceed;
    }

    private void CheckEditorAndAddMenu(object source, ElapsedEventArgs e)
    {
        var editor = Instances.DocumentEditor;
        // Invoke needs a created handle, so a tick that finds the editor without one waits for the
        // next tick.
        if (editor != null && editor.IsHandleCreated)
        {
            // The timer is stopped before the menu is built so that later ticks do not start the
            // build again.
            _timer.Stop();
            _timer.Dispose();

            // System.Timers raises Elapsed on a thread-pool thread. Invoke runs the menu work on
            // the editor's UI thread and blocks until it finishes.
            editor.Invoke(new Action(() =>
            {
                // Find the main menu strip
                foreach (Control control in editor.Controls)
                {
                    if (control is MenuStrip mainMenu)
                    {
                        // Check if RatsNest menu already exists
                        bool exists = false;
                        foreach (ToolStripItem item in mainMenu.Items)
                        {
                            // Items are matched by their visible text, so a menu that is already
                            // present is not added a second time.
                            if (item.Text == "RatsNest")
                            {
                                exists = true;
                                break;
                            }
                        }

                        // Add RatsNest menu if it doesn't exist
                        if (!exists)
                        {
                            var ratsNestMenu = new ToolStripMenuItem("RatsNest");

                            // The third argument is the click handler that this item calls.
                            var scrambleItem = new ToolStripMenuItem("Scramble", null, OnScramble);
                            ratsNestMenu.DropDownItems.Add(scrambleItem);

                            var organizeItem = new ToolStripMenuItem("Organize All", null, OnOrganizeAll);
                            ratsNestMenu.DropDownItems.Add(organizeItem);

                            var organizeSelectedItem = new ToolStripMenuItem("Organize Selected", null, OnOrganizeSelected);
                            ratsNestMenu.DropDownItems.Add(organizeSelectedItem);

                            var preferencesItem = new ToolStripMenuItem("Preferences", null, OnPreferences);
                            ratsNestMenu.DropDownItems.Add(preferencesItem);

                            mainMenu.Items.Add(ratsNestMenu);
                        }
                        // Only the first MenuStrip among the editor's direct child controls gets
                        // the menu.
                        break;
                    }
                }
            }));
        }
    }

    private void OnScramble(object sender, EventArgs e)
    {
        // Passes true, which is the same argument the selected-only functions in RatsNestFunctions
        // pass.
        var graph = RatsNestUtils.GetComponentGraph(true);
        // Preferences are read from the file on every click, so the values saved most recently are
        // the ones used.
        var prefs = Preferences.Load();
        RatsNestFunctions.ScrambleComponents(graph, prefs);
    }

    private void OnOrganize(object sender, EventArgs e)
    {
        var prefs = Preferences.Load();
        RatsNestFunctions.OrganizeAllComponents(prefs);
    }

    private void OnOrganizeAll(object sender, EventArgs e)
    {
        var prefs = Preferences.Load();
        RatsNestFunctions.OrganizeAllComponents(prefs);
    }

    private void OnOrganizeSelected(object sender, EventArgs e)
    {
        var prefs = Preferences.Load();
        RatsNestFunctions.OrganizeSelectedComponents(prefs);
    }

    private void OnPreferences(object sender, EventArgs e)
    {
        RatsNestMenu.ShowPreferencesDialog();
    }
}
