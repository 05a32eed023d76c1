/*
 * Loads the ad-hoc templates the current role may raise and exposes the chosen one. Init fetches
 * the list for the resolved scope, fills Adhocs on the UI thread and selects the requested
 * template. Each selection change raises ControlStatusChanged, and GetResult wraps the current
 * choice in a SelectTemplate_Result that can load the template's attributes on demand.
 */
using Telbevex.Api.ActivityExchange.Session;
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public class SelectTemplate_VM : Base_VM
    {
        public event System.EventHandler ControlStatusChanged;

        public ObservableCollection<ActivityTemplate> Adhocs { get; private set; } = new ObservableCollection<ActivityTemplate>();


        private int _AdhocSelectedIndex;
        public int AdhocSelectedIndex
        {
            get => _AdhocSelectedIndex;
            set
            {
                _AdhocSelectedIndex = value;
                RaisePropertyChanged();

                // Raised on every assignment, even when the index did not change. This means Init
                // always triggers the wizard's handler.
                ControlStatusChanged?.Invoke(this, null);
            }
        }

        public async Task Init(ActivityTemplate initial_selected_template)
        {
            List<ActivityTemplate> results = null;
            // A missing team resolves with id 0. The Team branch then reads teamTelbevex.id
            // directly, so it relies on the scope not choosing Team when there is no team.
            AdhocTemplateScope scope = AdhocTemplateScopes.Resolve(App.CurrentRole, GeneralContext.teamTelbevex?.id ?? 0);
            // Any scope other than Project or Team leaves results null, so the list ends up empty.
            switch (scope)
            {
                case AdhocTemplateScope.Project:
                    results = await Tools.AE.GetAvailableAdhocTemplatesForProjectAsync();
                    break;
                case AdhocTemplateScope.Team:
                    results = await Tools.AE.GetAvailableAdhocTemplatesForTeamAsync(GeneralContext.teamTelbevex.id);
                    break;
            }
            int index = 0;
            int index_to_select = 0;
            int selected_id = 0;
            if (initial_selected_template != null)
                selected_id = initial_selected_template.id;

            // Invoke runs the fill synchronously on the UI thread, which owns the bound
            // collection. The index is settled before the attribute load below.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Adhocs.Clear();
                if (results != null)
                    foreach (ActivityTemplate item in results)
                    {
                        Adhocs.Add(item);

                        // Example: ids 5, 9 and 12 with initial template 9 select index 1. If no
                        // id matches, index 0 is selected.
                        if (item.id == selected_id)
                            index_to_select = index;

                        index++;
                    }

                AdhocSelectedIndex = index_to_select;
            }));

            // Works on a fresh wrapper, separate from the one the wizard's handler received, so
            // the attributes may be requested twice for the same template object.
            await GetResult().Template_get();
        }

        public SelectTemplate_Result GetResult()
        {
            // Example: an empty list leaves index 0, and 0 is not less than a count of 0, so the
            // result wraps null.
            if (AdhocSelectedIndex < 0 || AdhocSelectedIndex >= Adhocs.Count)
                return new SelectTemplate_Result(null);

            return new SelectTemplate_Result(Adhocs[AdhocSelectedIndex]);
        }
    }

    /// <summary>
    /// Wraps one chosen template, which may be null. The loaded flag belongs to each wrapper, so a
    /// new wrapper from GetResult loads the attributes again.
    /// </summary>
    public class SelectTemplate_Result
    {
        private bool _templateAttsLoaded = false;

        private ActivityTemplate _template;
        public ActivityTemplate loadedTemplate
        {
            get => _template;
        }

        public SelectTemplate_Result(ActivityTemplate template)
        {
            _template = template;
        }

        /// <summary>
        /// Returns null without any calls when no template was chosen. Otherwise it fills
        /// SystemAtts and TemplateAtts on the template object itself, at most once per wrapper.
        /// </summary>
        public async Task<ActivityTemplate> Template_get()
        {
            // we can only do the following here (async), not in constructor (sync). need to make it rerunnable so that we can reload template objects whenever template is updated (by check-in changesets, f.i.)
            if (_template != null)
                if (_templateAttsLoaded == false)
                {
                    _template.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(_template);

                    _template.TemplateAtts = await Tools.AE.GetObjDataAttsAsync(_template.id, 26, 3);

                    // Set only after both loads complete, so a load that throws leaves the flag
                    // false and the next call tries again.
                    _templateAttsLoaded = true;
                }

            return _template;
        }
    }
}
