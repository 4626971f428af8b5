/*
 * Edits the axis response settings for four presets, each keeping its AxisValues in the Tag of its
 * preset radio button. Event_Preset_Checked, SetAxisValues and Reset point m_current at the
 * checked preset's Tag object, and the slider and response-mode handlers write edits straight into
 * that object, so edits land in the preset itself. Two dictionaries hold snapshots: one of saved
 * values and one of defaults. The Reset methods clone these snapshots back into the Tags. After
 * each change the Apply button is enabled when any preset differs from its saved snapshot or the
 * checked preset differs from the loaded one. Apply only raises ApplyClicked for the owner to act
 * on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zalvazo.Devices;


namespace LYNX9
{
    /// <summary>
    /// Setting wrapper. Contains common code for setting particular axis response modes and deadbands.
    /// </summary>
    public partial class AxisSetting : UserControl
    {
        //
        // Types
        //
        public enum Preset
        {
            Fps,
            Racing,
            Arcade,
            Custom,
            NotSelected,
        };

        //
        // Private data
        //
        private AxisValues m_current;
        /// <summary>
        /// One shared glow, black with zero shadow depth and a blur of 20, marks whichever preset
        /// LoadedPreset names.
        /// </summary>
        private System.Windows.Media.Effects.DropShadowEffect m_loadedEffect;
        /// <summary>
        /// Preset the owner reports as loaded. It starts as NotSelected, so no glow is shown and
        /// Reset() leaves the selection alone until it is set.
        /// </summary>
        private Preset m_loaded = Preset.NotSelected;
        /// <summary>
        /// Cloned snapshots taken by SaveCurrentValues. The Reset overloads clone again when
        /// copying back, so later edits never reach these objects.
        /// </summary>
        private Dictionary<Preset, AxisValues> m_savedValues = new Dictionary<Preset, AxisValues>();
        /// <summary>
        /// Defaults given to SetDefaultValues, stored as passed and cloned only when
        /// ResetToDefaults copies them into the Tags.
        /// </summary>
        private Dictionary<Preset, AxisValues> m_defaultValues = new Dictionary<Preset, AxisValues>();

        //
        // Public functions
        //
        public AxisSetting()
        {
            this.InitializeComponent();

            m_loadedEffect = new System.Windows.Media.Effects.DropShadowEffect();
            m_loadedEffect.Color = new System.Windows.Media.Color() { A = 0xFF, R = 0x00, G = 0x00, B = 0x00 };
            m_loadedEffect.ShadowDepth = 0;
            m_loadedEffect.BlurRadius = 20;

            // The internal handlers copy each slider's value into m_current and then refresh the
            // Apply state.
            w_sensitivity1.ValueChanged += Event_Sensitivity1_ValueChanged;
            w_sensitivity2.ValueChanged += Event_Sensitivity2_ValueChanged;
            w_deadband1.ValueChanged += Event_Deadband1_ValueChanged;
            w_deadband2.ValueChanged += Event_Deadband2_ValueChanged;

            // Each mode button carries its Response value in Tag, and
            // Event_ResponseModeChanged_Event unboxes it, so one handler serves all three buttons.
            w_modeNormal.Tag = AxisValues.Response.Normal;
            w_modeTwitch.Tag = AxisValues.Response.Twitch;
            w_modePrecision.Tag = AxisValues.Response.Precision;

            w_modeNormal.Click += Event_ResponseModeChanged_Event;
            w_modeTwitch.Click += Event_ResponseModeChanged_Event;
            w_modePrecision.Click += Event_ResponseModeChanged_Event;

            // Seeds an entry for each preset so UpdateApplyStatus can index every preset before
            // the first SaveCurrentValues without a missing-key exception.
            m_savedValues[Preset.Fps] = null;
            m_savedValues[Preset.Racing] = null;
            m_savedValues[Preset.Arcade] = null;
            m_savedValues[Preset.Custom] = null;
        }

        /// <summary>
        /// Raised by Apply with null arguments. The control neither saves values nor changes
        /// LoadedPreset when it fires.
        /// </summary>
        public event EventHandler<EventArgs> ApplyClicked;

        /// <summary>
        /// These forwarders attach outside handlers directly to the slider's own ValueChanged,
        /// alongside the internal handlers added in the constructor.
        /// </summary>
        public event RoutedEventHandler Sensitivity1ValueChanged
        {
            add { w_sensitivity1.ValueChanged += value; }
            remove { w_sensitivity1.ValueChanged -= value; }
        }
        public event RoutedEventHandler Sensitivity2ValueChanged
        {
            add { w_sensitivity2.ValueChanged += value; }
            remove { w_sensitivity2.ValueChanged -= value; }
        }
        public event RoutedEventHandler Deadband1ValueChanged
        {
            add { w_deadband1.ValueChanged += value; }
            remove { w_deadband1.ValueChanged -= value; }
        }
        public event RoutedEventHandler Deadband2ValueChanged
        {
            add { w_deadband2.ValueChanged += value; }
            remove { w_deadband2.ValueChanged -= value; }
        }

        /// <summary>
        /// Reflects the Apply button state that UpdateApplyStatus keeps current.
        /// </summary>
        public bool IsApplyNeeded => w_apply.IsEnabled;

        public Zalvazo.Branding.Mainstream.LabeledSlider Sensitivity1 => w_sensitivity1;
        public Zalvazo.Branding.Mainstream.LabeledSlider Sensitivity2 => w_sensitivity2;

        public Zalvazo.Branding.Mainstream.LabeledSlider Deadband1 => w_deadband1;
        public Zalvazo.Branding.Mainstream.LabeledSlider Deadband2 => w_deadband2;

        /// <summary>
        /// The getter returns the Tag object itself, not a copy, or null if the Tag holds no
        /// AxisValues. The setter stores the given object by reference and refreshes the sliders
        /// when this preset is checked.
        /// </summary>
        public AxisValues Fps
        {
          get { return w_presetFps.Tag as AxisValues;}
          set { SetAxisValues(w_presetFps, value);  }
        }
        public AxisValues Racing
        {
          get { return w_presetRacing.Tag as AxisValues; }
          set { SetAxisValues(w_presetRacing, value); }
        }
        public AxisValues Arcade
        {
          get { return w_presetArcade.Tag as AxisValues; }
          set { SetAxisValues(w_presetArcade, value); }
        }
        public AxisValues Custom
        {
          get { return w_presetCustom.Tag as AxisValues; }
          set { SetAxisValues(w_presetCustom, value); }
        }

        /// <summary>
        /// The getter reads the radio buttons. Setting NotSelected matches no case and leaves the
        /// current check unchanged. Checking one button unchecks the others because
        /// SetDefaultValues gives them a shared GroupName.
        /// </summary>
        public Preset SelectedPreset
        {
            get
            {
                return GetSelectedPresetEnum();
            }
            set
            {
                switch (value)
                {
                    case Preset.Fps: w_presetFps.IsChecked = true; break;
                    case Preset.Racing: w_presetRacing.IsChecked = true; break;
                    case Preset.Arcade: w_presetArcade.IsChecked = true; break;
                    case Preset.Custom: w_presetCustom.IsChecked = true; break;
                }
            }
        }

        /// <summary>
        /// The setter removes the glow from the previously loaded preset before adding it to the
        /// new one, so at most one button glows. NotSelected just clears it.
        /// </summary>
        public Preset LoadedPreset
        {
            get { return m_loaded; }
            set
            {
                switch(m_loaded)
                {
                    case Preset.Fps: w_presetFps.ClearValue(UIElement.EffectProperty); break;
                    case Preset.Racing: w_presetRacing.ClearValue(UIElement.EffectProperty); break;
                    case Preset.Arcade: w_presetArcade.ClearValue(UIElement.EffectProperty); break;
                    case Preset.Custom: w_presetCustom.ClearValue(UIElement.EffectProperty); break;
                }

                switch (value)
                {
                    case Preset.Fps: w_presetFps.Effect = m_loadedEffect; break;
                    case Preset.Racing: w_presetRacing.Effect = m_loadedEffect; break;
                    case Preset.Arcade: w_presetArcade.Effect = m_loadedEffect; break;
                    case Preset.Custom: w_presetCustom.Effect = m_loadedEffect; break;
                }

                m_loaded = value;
            }
        }

        /// <summary>
        /// Fills the defaults that ResetToDefaults indexes and scopes both radio groups by the
        /// given names, so separate instances keep independent groups. It then copies the defaults
        /// into every Tag. The Fps selection made here is replaced by Custom inside
        /// ResetToDefaults.
        /// </summary>
        public void SetDefaultValues(AxisValues fps, AxisValues racing, AxisValues arcade, AxisValues custom, string presetGroupName, string modeGroupName)
        {
            m_defaultValues[Preset.Fps] = fps;
            m_defaultValues[Preset.Racing] = racing;
            m_defaultValues[Preset.Arcade] = arcade;
            m_defaultValues[Preset.Custom] = custom;
            
            w_presetFps.GroupName = presetGroupName;
            w_presetRacing.GroupName = presetGroupName;
            w_presetArcade.GroupName = presetGroupName;
            w_presetCustom.GroupName = presetGroupName;

            w_modeNormal.GroupName = modeGroupName;
            w_modeTwitch.GroupName = modeGroupName;
            w_modePrecision.GroupName = modeGroupName;

            SelectedPreset = Preset.Fps;
            ResetToDefaults();
        }

        public void ApplyLocalizationStrings()
        {
            // Localized text is shown in upper case.
            w_apply.Content = Pr0fileEditorForms.Localize.Apply.ToUpper();
            w_reset.Content = Pr0fileEditorForms.Localize.Reset.ToUpper();
            
            w_presetsTitle.Content = Pr0fileEditorForms.Localize.Presets.ToUpper();
            w_presetFps.Content = Pr0fileEditorForms.Localize.FPS.ToUpper();
            w_presetRacing.Content = Pr0fileEditorForms.Localize.Racing.ToUpper();
            w_presetArcade.Content = Pr0fileEditorForms.Localize.Arcade.ToUpper();
            w_presetCustom.Content = Pr0fileEditorForms.Localize.Custom.ToUpper();

            w_responseModeTitle.Content = Pr0fileEditorForms.Localize.ResponseMode.ToUpper();
            w_modeNormal.Content = Pr0fileEditorForms.Localize.Normal.ToUpper();
            w_modeTwitch.Content = Pr0fileEditorForms.Localize.Twitch.ToUpper();
            w_modePrecision.Content = Pr0fileEditorForms.Localize.Precision.ToUpper();
        }

        public void Apply()
        {
            ApplyClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Restores only the checked preset from its saved snapshot, then re-checks the loaded
        /// preset, so an unapplied change of selection is discarded too. With LoadedPreset at
        /// NotSelected the selection stays as it is.
        /// </summary>
        public void Reset()
        {
            //
            // Only reset the currently selected preset
            //
            Reset(GetSelectedPresetEnum(), m_savedValues);

            //
            // Select the loaded preset
            //
            SelectedPreset = LoadedPreset;
        }

        /// <summary>
        /// Stores a fresh clone of values[valueSet] in that preset's Tag, so editing it cannot
        /// alter the source dictionary. NotSelected matches no case and leaves v null. Example:
        /// with Racing checked, Reset(Racing, m_savedValues) gives the Racing button a new clone,
        /// makes it m_current and pushes it to the sliders, while Reset(Fps, ...) would only
        /// replace the Fps Tag.
        /// </summary>
        public void Reset(Preset valueSet, Dictionary<Preset, AxisValues> values)
        {
            AxisValues v = null;

            switch (valueSet)
            {
                case Preset.Fps:
                    v = values[valueSet].Clone();
                    w_presetFps.Tag = v;
                    break;
                case Preset.Racing:
                    v = values[valueSet].Clone();
                    w_presetRacing.Tag = v;
                    break;
                case Preset.Arcade:
                    v = values[valueSet].Clone();
                    w_presetArcade.Tag = v;
                    break;
                case Preset.Custom:
                    v = values[valueSet].Clone();
                    w_presetCustom.Tag = v;
                    break;
            }

            // Only the checked preset drives the UI. When nothing is checked and valueSet is
            // NotSelected, m_current becomes null and UpdateUi returns early.
            if (GetSelectedPresetEnum() == valueSet)
            {
                m_current = v;
                UpdateUi();
            }
        }

        /// <summary>
        /// The loop also visits NotSelected, which changes no Tag.
        /// </summary>
        public void ResetAll()
        {
            //
            // Reset values for all presets
            //
            foreach (Preset set in Enum.GetValues(typeof(Preset)))
            {
                Reset(set, m_savedValues);
            }
        }

        /// <summary>
        /// Only the Custom pass of the loop matches the checked preset, so Fps, Racing and Arcade
        /// receive their defaults without touching the sliders. Custom stays checked afterwards.
        /// </summary>
        public void ResetToDefaults()
        {
            //
            // Force to custom so that when we set all presets to defaults, UI updates
            //
            SelectedPreset = Preset.Custom;

            //
            // Reset values for all presets
            //
            foreach (Preset set in Enum.GetValues(typeof(Preset)))
            {
                Reset(set, m_defaultValues);
            }
        }

        /// <summary>
        /// Replaces the snapshot with clones of the four current Tags, so later edits made through
        /// m_current leave it untouched. Expects all four presets to hold values.
        /// </summary>
        public void SaveCurrentValues()
        {
            m_savedValues.Clear();
            m_savedValues[Preset.Fps] = Fps.Clone();
            m_savedValues[Preset.Racing] = Racing.Clone();
            m_savedValues[Preset.Arcade] = Arcade.Clone();
            m_savedValues[Preset.Custom] = Custom.Clone();

            UpdateApplyStatus();
        }

        private void UpdateUi()
        {
            if (null == m_current)
            {
                return;
            }

            // Slider values are read from a copy because each assignment raises ValueChanged, and
            // those handlers write the slider value back into m_current before the remaining
            // fields are copied.
            AxisValues v = m_current.Clone();
            w_sensitivity1.Value = v.Sensitivity1;
            w_sensitivity2.Value = v.Sensitivity2;
            w_deadband1.Value = v.Deadband1;
            w_deadband2.Value = v.Deadband2;

            // A response mode outside these three cases leaves the mode buttons unchanged.
            switch (m_current.ResponseMode)
            {
                case AxisValues.Response.Normal: w_modeNormal.IsChecked = true; break;
                case AxisValues.Response.Precision: w_modePrecision.IsChecked = true; break;
                case AxisValues.Response.Twitch: w_modeTwitch.IsChecked = true; break;
            }

            UpdateApplyStatus();
        }

        /// <summary>
        /// Apply is enabled if any preset differs from its saved snapshot under the != operator, or
        /// if the checked preset is not the loaded one. Otherwise Apply is disabled.
        /// </summary>
        private void UpdateApplyStatus()
        {
            bool enabled = false;

            //
            // Check current values against the last ones that were saved  
            //
            if (Fps != m_savedValues[Preset.Fps]) { enabled = true; }
            if (Racing != m_savedValues[Preset.Racing]) { enabled = true; }
            if (Arcade != m_savedValues[Preset.Arcade]) { enabled = true; }
            if (Custom != m_savedValues[Preset.Custom]) { enabled = true; }
            if (SelectedPreset != LoadedPreset) { enabled = true; }

            w_apply.IsEnabled = enabled;
        }

        /// <summary>
        /// Keeps the caller's object, not a clone, so later edits through m_current change that
        /// same object.
        /// </summary>
        private void SetAxisValues(RadioButton radio, AxisValues value)
        {
            radio.Tag = value;
            if (radio.IsChecked == true)
            {
                m_current = value;
                UpdateUi();
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so comparing with true treats null as unchecked. The first
        /// checked button in Fps, Racing, Arcade, Custom order wins, and NotSelected means none is
        /// checked.
        /// </summary>
        private Preset GetSelectedPresetEnum()
        {
            Preset set = Preset.NotSelected;

            if (true == w_presetFps.IsChecked)
            {
                set = Preset.Fps;
            }
            else if (true == w_presetRacing.IsChecked)
            {
                set = Preset.Racing;
            }
            else if (true == w_presetArcade.IsChecked)
            {
                set = Preset.Arcade;
            }
            else if (true == w_presetCustom.IsChecked)
            {
                set = Preset.Custom;
            }

            return set;
        }
        #region Event Handlers
        /// <summary>
        /// Points m_current at the preset's own Tag object, so slider edits go straight into that
        /// preset. A button with no AxisValues in Tag is ignored.
        /// </summary>
        private void Event_Preset_Checked(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (null != element)
            {
                AxisValues axis = element.Tag as AxisValues;
                if (null != axis)
                {
                    m_current = axis;
                    UpdateUi();
                }
            }
        }

        private void Event_Deadband2_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Edits are dropped while no preset is current, which includes ValueChanged raised
            // before any values are loaded.
            if (null == m_current)
            {   
                return;
            }

            Slider slider = sender as Slider;
            m_current.Deadband2 = slider.Value;

            UpdateApplyStatus();
        }

        private void Event_Deadband1_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (null == m_current)
            {
                return;
            }

            Slider slider = sender as Slider;
            m_current.Deadband1 = slider.Value;

            UpdateApplyStatus();
        }

        private void Event_Sensitivity2_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (null == m_current)
            {
                return;
            }

            Slider slider = sender as Slider;
            m_current.Sensitivity2 = slider.Value;

            UpdateApplyStatus();
        }

        private void Event_Sensitivity1_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (null == m_current)
            {
                return;
            }

            Slider slider = sender as Slider;
            m_current.Sensitivity1 = slider.Value;

            UpdateApplyStatus();
        }

        private void Event_ResponseModeChanged_Event(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Takes the new mode from the Tag value set in the constructor.
            m_current.ResponseMode = (AxisValues.Response)element.Tag;

            UpdateApplyStatus();
        }

        private void Event_Apply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void Event_Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }
        #endregion
    }
}
