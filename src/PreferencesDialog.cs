/*
 * Lets the user edit the horizontal and vertical layout spacing held in a Preferences object. Each
 * spacing has a slider paired with a numeric stepper, and their change handlers keep the two in
 * step. Every change calls OnSpacingChanged, which re-runs the layout with a throwaway Preferences
 * object while Live Preview is ticked. Only OK copies the stepper values into the object passed in
 * and saves it, and Cancel closes without writing anything.
 */
using Eto.Forms;

namespace RatsNest
{
    public class PreferencesDialog : Dialog
    {
        private Slider horizontalSpacingSlider;
        private Slider verticalSpacingSlider;
        private NumericStepper horizontalSpacingField;
        private NumericStepper verticalSpacingField;
        private CheckBox previewCheckBox;
        /// <summary>
        /// This is the caller's object: it seeds the controls here and is written only by
        /// ApplyPreferences.
        /// </summary>
        private Preferences preferences;
        
        public PreferencesDialog(Preferences preferences)
        {
            this.preferences = preferences;

            Title = "RatsNest Layout Preferences";
            ClientSize = new Eto.Drawing.Size(400, 180);
            Resizable = false;

            // Slider values are integers, so the stored spacing is truncated when seeding it; for
            // example 45.7 becomes 45.
            horizontalSpacingSlider = new Slider
            {
                MinValue = 20,
                MaxValue = 2000,
                Value = (int)preferences.HorizontalSpacing
            };

            // Apply and preview read the steppers rather than the sliders, so the stepper holds
            // the value that counts.
            horizontalSpacingField = new NumericStepper
            {
                MinValue = 20,
                MaxValue = 200,
                Value = preferences.HorizontalSpacing,
                DecimalPlaces = 0
            };

            verticalSpacingSlider = new Slider
            {
                MinValue = 20,
                MaxValue = 100,
                Value = (int)preferences.VerticalSpacing
            };

            verticalSpacingField = new NumericStepper
            {
                MinValue = 20,
                MaxValue = 100,
                Value = preferences.VerticalSpacing,
                DecimalPlaces = 0
            };

            // Starts unticked, so moving a control does not re-lay out the canvas until the user
            // opts in.
            previewCheckBox = new CheckBox
            {
                Text = "Live Preview",
                Checked = false
            };

            // Event handling
            horizontalSpacingSlider.ValueChanged += (s, e) => {
                // The slider value is copied into the stepper before the preview runs, because
                // OnSpacingChanged reads the stepper values.
                horizontalSpacingField.Value = horizontalSpacingSlider.Value;
                OnSpacingChanged();
            };
            horizontalSpacingField.ValueChanged += (s, e) => {
                // The cast drops any fraction, and DecimalPlaces = 0 keeps the shown value whole.
                horizontalSpacingSlider.Value = (int)horizontalSpacingField.Value;
                OnSpacingChanged();
            };

            verticalSpacingSlider.ValueChanged += (s, e) => {
                verticalSpacingField.Value = verticalSpacingSlider.Value;
                OnSpacingChanged();
            };
            verticalSpacingField.ValueChanged += (s, e) => {
                verticalSpacingSlider.Value = (int)verticalSpacingField.Value;
                OnSpacingChanged();
            };

            // Each row has three columns: label, slider and stepper. The preview row uses an empty
            // label and an empty panel so the checkbox sits under the sliders.
            Content = new TableLayout
            {
                Padding = 10,
                Spacing = new Eto.Drawing.Size(10, 10),
                Rows =
                {
                    new TableRow(
                        new Label { Text = "Horizontal Spacing", VerticalAlignment = VerticalAlignment.Center },
                        horizontalSpacingSlider,
                        horizontalSpacingField
                    ),
                    new TableRow(
                        new Label { Text = "Vertical Spacing", VerticalAlignment = VerticalAlignment.Center },
                        verticalSpacingSlider,
                        verticalSpacingField
                    ),
                    new TableRow(
                        new Label { Text = "", VerticalAlignment = VerticalAlignment.Center },
                        previewCheckBox,
                        new Panel()
                    ),
                    null // Fills remaining vertical space
                }
            };

            Button okButton = new Button { Text = "OK" };
            okButton.Click += (s, e) =>
            {
                // Persists the chosen values before the dialog closes.
                ApplyPreferences();
                Close();
            };

            Button cancelButton = new Button { Text = "Cancel" };
            // Cancel skips ApplyPreferences, so the caller's Preferences keeps its values, and
            // nothing here undoes a layout already applied by live preview.
            cancelButton.Click += (s, e) => Close();

            PositiveButtons.Add(okButton);
            NegativeButtons.Add(cancelButton);
        }

        private void ApplyPreferences()
        {
            preferences.HorizontalSpacing = horizontalSpacingField.Value;
            preferences.VerticalSpacing = verticalSpacingField.Value;
            preferences.Save();
        }

        private void OnSpacingChanged()
        {
            // Checked is a nullable bool, so comparing it with true treats null as unticked.
            if (previewCheckBox.Checked == true)
            {
                // A separate object is used so that previewing neither changes the caller's
                // preferences nor calls Save.
                var tempPrefs = new Preferences
                {
                    HorizontalSpacing = horizontalSpacingField.Value,
                    VerticalSpacing = verticalSpacingField.Value
                };

                // Runs on every spacing change while preview is on, so dragging a slider re-lays
                // out all components once per value change.
                RatsNestFunctions.OrganizeAllComponents(tempPrefs);
            }
        }
    }
}
