/*
 * Fills an ItemsControl with IPlugin instances taken from the shared ItemsLocator, chosen either
 * by a Region name or by a PluginType. Setting Region loads that region's plugins ordered by their
 * RegionAttribute index. Setting PluginType gathers matching plugins ordered by type name, and
 * first raises the bubbling BeforeItemsSource event so ancestors can edit the list. Both paths,
 * and switching InitializeOnLoad to true, lead to one step that calls Initialize on every item. A
 * per-control flag makes that step run at most once, and nothing loads in the designer.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Common
{
    public class PluginPresenter : ItemsControl
    {
        /// <summary>
        /// Wraps the routed event so handlers can be attached with ordinary event syntax; handlers
        /// receive PluginSourceRoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler BeforeItemsSource
        {
            add { AddHandler(BeforeItemsSourceEvent, value); }
            remove { RemoveHandler(BeforeItemsSourceEvent, value); }
        }

        public static readonly DependencyProperty RegionProperty =
                DependencyProperty.Register("Region", typeof(string), typeof(PluginPresenter),
                new PropertyMetadata(null, OnRegionNameChanged));

    
        /// <summary>
        /// Both loading paths and this property's change callback attempt initialization, so the
        /// order of these attributes in markup doesn't matter: whichever of Region, PluginType or
        /// InitializeOnLoad is set last performs it.
        /// </summary>
        public static readonly DependencyProperty InitializeOnLoadProperty =
                DependencyProperty.Register("InitializeOnLoad", typeof(bool), typeof(PluginPresenter),
                new PropertyMetadata(false, OnInitializeOnLoadChanged));

        public static readonly DependencyProperty PluginTypeProperty =
            DependencyProperty.Register("PluginType", typeof(Type), typeof(PluginPresenter),
            new PropertyMetadata(null, OnPluginTypeChanged));

        /// <summary>
        /// Bubbles from the presenter up through its ancestors before a PluginType load assigns
        /// ItemsSource; handlers may replace or edit Items, and the list left on the args becomes
        /// ItemsSource.
        /// </summary>
        public static readonly RoutedEvent BeforeItemsSourceEvent = EventManager.RegisterRoutedEvent("BeforeItemsSource",
            RoutingStrategy.Bubble, 
            typeof(PluginSourceRoutedEventArgs), typeof(PluginPresenter));

        /// <summary>
        /// Set by the first initialization pass and never reset, so plugins brought in by a later
        /// Region or PluginType change are not initialized by this control.
        /// </summary>
        bool pluginsInitialized = false;

        public class PluginSourceRoutedEventArgs : RoutedEventArgs
        {
            public PluginSourceRoutedEventArgs(List<IPlugin> items)
            {
                this.Items = items;
            }

            public List<IPlugin> Items { get; set; }
        }


        public PluginPresenter()
        {
            // Region still holds its registered default of null here, so this returns early; the
            // actual load happens when Region is set.
            LoadPlugins();
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or empty new name leaves the current ItemsSource as it is.
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {
                ((PluginPresenter)d).LoadPlugins();
            }
        }

        private static void OnPluginTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clearing PluginType to null leaves the current items in place.
            if (e.NewValue != null)
            {
                ((PluginPresenter)d).LoadPluginsByType();
            }
        }

        private static void OnInitializeOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            // Turning the flag on after items are already loaded initializes them now; turning it
            // off does nothing.
            if((bool)e.NewValue)
            {
                ((PluginPresenter)d).InitializeAllIfAutoExecuteEnabled();
            }
        }

        private void LoadPlugins()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (this.Region == null)
            {
                return;
            }

            // Each plugin type must carry a RegionAttribute, because First() throws when none is
            // found; plugins are shown in ascending Index order, so indexes 3, 1, 2 display as 1,
            // 2, 3.
            var plugins = ItemsLocator.GetItems<IPlugin>(this.Region).OrderBy(x => x.GetType().GetCustomAttributes<RegionAttribute>(true).First().Index);

            ItemsSource = plugins;

            InitializeAllIfAutoExecuteEnabled();
        }

        private void LoadPluginsByType()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            
            // Keeps entries whose Type equals PluginType or is assignable to it (subclasses or
            // implementations), sorts them by the plugin's full type name, and materializes a list
            // that event handlers can modify.
            PluginSourceRoutedEventArgs e = new PluginSourceRoutedEventArgs(ItemsLocator.GetItems<IPlugin>(x => x.Type==PluginType || PluginType.IsAssignableFrom(x.Type)).OrderBy(x => x.GetType().FullName).ToList());
            e.RoutedEvent = PluginPresenter.BeforeItemsSourceEvent;

            this.RaiseEvent(e);

            // Reads Items back from the args, so a handler that swapped in another list or removed
            // entries changes what is shown.
            ItemsSource = e.Items;

            InitializeAllIfAutoExecuteEnabled();
        }

        private void InitializeAllIfAutoExecuteEnabled()
        {
            // Requires all three: no earlier pass, InitializeOnLoad true, and items loaded; the
            // flag is set before the loop, so a nested call made during an Initialize does
            // nothing.
            if (!pluginsInitialized && this.InitializeOnLoad && ItemsSource != null)
            {
                pluginsInitialized = true;
                // Every item is cast to IPlugin, so an ItemsSource holding other item types would
                // throw here.
                foreach (var item in ItemsSource)
                {
                    ((IPlugin)item).Initialize();
                }
            }
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        static ItemsLocator ItemsLocator { get { return BrinevexContainer.Resolve<ItemsLocator>(); } }

        public string Region
        {
            get { return (string)GetValue(RegionProperty); }
            set { SetValue(RegionProperty, value); }
        }

        public bool InitializeOnLoad
        {
            get { return (bool)GetValue(InitializeOnLoadProperty); }
            set { SetValue(InitializeOnLoadProperty, value); }
        }

        public Type PluginType
        {
            get { return (Type)GetValue(PluginTypeProperty); }
            set { SetValue(PluginTypeProperty, value); }
        }

    }
}
