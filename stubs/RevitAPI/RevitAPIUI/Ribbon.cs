// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): ribbon tabs, panels, buttons and their data. This is not Revit.
// Nothing is drawn: tabs, panels and items are recorded in memory, one ribbon per session (RibbonStore).
// Image/LargeImage are System.Windows.Media.ImageSource as in Revit: the only WPF types in the Revit stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>The session's ribbon: tab name -> panels, in creation order.</summary>
    internal static partial class RibbonStore
    {
        private static readonly List<KeyValuePair<string, List<RibbonPanel>>> Tabs = new List<KeyValuePair<string, List<RibbonPanel>>>();

        private static List<RibbonPanel> Find(string tabName)
        {
            foreach (var tab in Tabs)
                if (tab.Key == tabName) return tab.Value;
            return null;
        }

        public static void CreateTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new ArgumentException("The tab name is empty.", nameof(tabName));
            if (Find(tabName) != null) throw new ArgumentException("A tab named \"" + tabName + "\" already exists.", nameof(tabName));
            Tabs.Add(new KeyValuePair<string, List<RibbonPanel>>(tabName, new List<RibbonPanel>()));
        }

        public static List<RibbonPanel> GetPanels(string tabName)
        {
            var panels = Find(tabName) ?? throw new ArgumentException("There is no tab named \"" + tabName + "\".", nameof(tabName));
            return panels.ToList();
        }

        public static RibbonPanel CreatePanel(string tabName, string panelName)
        {
            var panels = Find(tabName) ?? throw new ArgumentException("There is no tab named \"" + tabName + "\".", nameof(tabName));
            if (panels.Any(p => p.Name == panelName))
                throw new ArgumentException("The tab already has a panel named \"" + panelName + "\".", nameof(panelName));
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public static IList<string> TabNames() => Tabs.Select(t => t.Key).ToList();

        public static void Reset() => Tabs.Clear();
    }

    public partial class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
            Title = name;
        }

        public string Name { get; set; }
        public string Title { get; set; }

        /// <summary>Stand-in helper: how many items were added as stacks (of 2 or 3).</summary>
        public int StackCount { get; private set; }

        public IList<RibbonItem> GetItems() => _items.ToList();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = Make(itemData);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            return AddStack(item1, item2, item3);
        }

        private IList<RibbonItem> AddStack(params RibbonItemData[] data)
        {
            if (data.Select(d => d?.Name).Distinct().Count() != data.Length)
                throw new ArgumentException("Stacked items must have different names.");
            var made = data.Select(Make).ToList();
            _items.AddRange(made);
            // StackCount counts calls, not items: a stack of three adds three items but only one
            // to the count. Every name is checked and every item is made before AddRange, so a
            // clash (say the third name is already on the panel) throws with neither the items nor
            // the count changed.
            StackCount++;
            return made;
        }

        private RibbonItem Make(RibbonItemData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (string.IsNullOrEmpty(data.Name)) throw new ArgumentException("The item has no name.");
            if (_items.Any(i => i.Name == data.Name))
                throw new ArgumentException("The panel already has an item named \"" + data.Name + "\".");
            return data.CreateItem();
        }
    }

    public partial class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public partial class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public abstract partial class RibbonItemData
    {
        internal RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text, assemblyName, className)
        {
        }

        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }
}
