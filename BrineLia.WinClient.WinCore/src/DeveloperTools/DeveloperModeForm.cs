/*
 * Builds a three-tab, read-only window whose upper grids bind to BindingLists of view models and
 * whose lower grids show the key/value details of the selected row. Notifications are pushed in by
 * a subscription on the notification service. Entities and queued workflow events are pulled every
 * 500 ms by a thread-pool timer that posts RefreshView to the UI thread. Every change to the three
 * lists is marshalled through BeginInvoke, so the bound grids are only touched on the UI thread.
 * That marshalling works before the form is first shown because the constructor creates the window
 * handle itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autofac;
using BrineLia.WinClient.WinCore.DeveloperTools.Helpers;
using BrineLia.WinClient.WinCore.DeveloperTools.Mappers;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.WorkflowManager;

namespace BrineLia.WinClient.WinCore.DeveloperTools
{
    /// <summary>
    /// Shows what the running client does: its workflow entities with their attributes, the
    /// notifications as they are published and the workflow events waiting in the queue.
    /// </summary>
    public class DeveloperModeForm : Form
    {
        private readonly IWorkflowManager _workflowManager;
        private readonly BindingList<WfEntityViewModel> _entities = new BindingList<WfEntityViewModel>();
        private readonly BindingList<NotificationViewModel> _notifications = new BindingList<NotificationViewModel>();
        private readonly BindingList<WorkflowEventParamsViewModel> _events = new BindingList<WorkflowEventParamsViewModel>();
        /// <summary>
        /// Fires on thread-pool threads; it is disposed in Dispose so it stops posting refreshes.
        /// </summary>
        private System.Threading.Timer _refreshTimer;

        public DeveloperModeForm(Autofac.IContainer container)
        {
            // Resolved once; RefreshView reads both the entity repository and the workflow
            // configuration through it on every tick.
            _workflowManager = container.Resolve<IWorkflowManager>();
            Text = "DranoTia WinClient - developer mode";
            Width = 1000;
            Height = 700;

            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(CreatePage("Entities", _entities, e => e.EntityAttributes));
            tabs.TabPages.Add(CreatePage("Notifications", _notifications, n => n.Data));
            tabs.TabPages.Add(CreatePage("Events", _events, e => e.Parameters));
            Controls.Add(tabs);

            // Notifications come on the publishers' threads.
            CreateHandle();
            // One mapper instance is shared by all notifications and is called on the publishers'
            // threads, outside the UI thread.
            var notificationMapper = new NotificationViewModelMapper();
            container.Resolve<INotificationService>().Subscribe((notification, context) =>
            {
                var viewModel = notificationMapper.MapTo(notification);
                // Only the Add is posted to the UI thread, because the BindingList raises change
                // events that redraw the bound grid.
                BeginInvoke((Action)(() => _notifications.Add(viewModel)));
            });

            // Both the due time and the period are 500 ms. Ticks may run concurrently on the pool,
            // but each only queues RefreshView, so refreshes run one after another on the UI
            // thread. Once the handle is gone, the check stops posting, since BeginInvoke throws
            // without a handle.
            _refreshTimer = new System.Threading.Timer(state =>
            {
                if (IsHandleCreated)
                {
                    BeginInvoke((Action)RefreshView);
                }
            }, null, 500, 500);
        }

        /// <summary>
        /// Adds entities that are new or have changed state; an entity that finished keeps its
        /// last row.
        /// </summary>
        private void RefreshView()
        {
            var entityMapper = new WfEntityViewModelMapper();
            var comparer = new WfEntityViewModelComparer();
            // A null Data from LoadAll is treated as no entities.
            foreach (var entity in _workflowManager.WfEntityRepository.LoadAll().Data ?? new List<BrineLia.Workflow.WfEntity>())
            {
                var viewModel = entityMapper.MapTo(entity);
                // Rows are matched by EntityId. The comparer then decides whether the stored row
                // still matches, in which case nothing is remapped.
                var existing = _entities.FirstOrDefault(e => e.EntityId == viewModel.EntityId);
                if (existing != null && comparer.Equals(existing, viewModel))
                {
                    continue;
                }
                // Lists the events allowed from the current state as EventId to DefaultEndState.
                // GroupBy with First keeps ToDictionary from throwing on a repeated EventId. For
                // example, two transitions from Init both on Start yield one entry, with the first
                // transition's end state.
                viewModel.Transitions = _workflowManager.WorkflowConfiguration.AllWorkflows
                    .Where(w => w.WorkflowId == viewModel.WorkflowId)
                    .SelectMany(w => w.AllTransitions)
                    .Where(t => t.StartState == viewModel.ActualState)
                    .GroupBy(t => t.EventId)
                    .ToDictionary(g => g.Key, g => g.First().DefaultEndState);
                if (existing != null)
                {
                    // Replacing at the same index keeps the row's position in the grid instead of
                    // moving the changed entity to the end.
                    _entities[_entities.IndexOf(existing)] = viewModel;
                }
                else
                {
                    _entities.Add(viewModel);
                }
            }

            var eventMapper = new WorkflowEventParamsViewModelMapper();
            var eventComparer = new BaseViewModelComparer();
            // The manager adds to and removes from its queue under the queue's lock, on other threads.
            var serialQueue = (_workflowManager as WorkflowManagerSerial)?.WorkflowEventsQueue ?? new List<WorkflowEvent>();
            WorkflowEvent[] queue;
            // Locks the same list object the manager locks and copies it. The mapping then runs
            // outside the lock, so the manager is held up only for the copy. A manager that is not
            // WorkflowManagerSerial leaves the Events tab empty.
            lock (serialQueue)
            {
                queue = serialQueue.ToArray();
            }
            // Null events and events without Params are skipped.
            foreach (var workflowEvent in queue.Where(e => e?.Params != null))
            {
                var viewModel = eventMapper.MapTo(workflowEvent.Params);
                // Events are only ever added. One that has left the queue stays listed, and one
                // equal by BaseViewModelComparer to a listed row is not added again.
                if (!_events.Any(e => eventComparer.Equals(e, viewModel)))
                {
                    _events.Add(viewModel);
                }
            }
        }

        /// <summary>
        /// The details selector picks the dictionary that fills the lower grid for the selected row
        /// of type T.
        /// </summary>
        private static TabPage CreatePage<T>(string title, BindingList<T> items, Func<T, IDictionary<string, object>> details)
        {
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = items, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            var detailGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            grid.SelectionChanged += (sender, args) =>
            {
                // No current row, or a bound item that is not a T, gives an empty detail grid.
                var selected = grid.CurrentRow?.DataBoundItem is T item ? details(item) : null;
                // Projects to objects with Key and Value properties because DataGridView shows the
                // public properties of list items. Convert.ToString turns a null value into an
                // empty string.
                detailGrid.DataSource = (selected ?? new Dictionary<string, object>())
                    .Select(p => new { Key = p.Key, Value = Convert.ToString(p.Value) }).ToList();
            };
            split.Panel1.Controls.Add(grid);
            split.Panel2.Controls.Add(detailGrid);
            var page = new TabPage(title);
            page.Controls.Add(split);
            return page;
        }

        protected override void Dispose(bool disposing)
        {
            // Stopping the timer first keeps new ticks from posting refreshes while the form is
            // torn down.
            _refreshTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
