// Stand-in for Office's command bars (Microsoft.Office.Core): not Office. Bars and controls live in
// memory; Execute raises a button's Click as a user's click does.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoBarPosition { msoBarTop = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : List<CommandBar>
    {
        /// <summary>
        /// A name that no bar has gives null here, where Office throws.
        /// </summary>
        public CommandBar this[object Index] => Find(bar => bar.Name == (string)Index);

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, (string)Name);
            Add(bar);
            return bar;
        }
    }

    public class CommandBar
    {
        private readonly CommandBars parent;

        internal CommandBar(CommandBars parent, string name)
        {
            this.parent = parent;
            Name = name;
        }

        public string Name { get; }
        public CommandBarControls Controls { get; } = new CommandBarControls();
        public void Delete() => parent.Remove(this);
    }

    public class CommandBarControls : List<CommandBarControl>
    {
        /// <summary>
        /// Every type but a popup gives a button here, and Id, Parameter, Before and Temporary are
        /// ignored, unlike Office.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control = (MsoControlType)Type == MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            control.parent = this;
            Add(control);
            return control;
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControls parent;
        public string Caption { get; set; }
        public string Tag { get; set; }
        public void Delete(object Temporary) => parent.Remove(this);
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }
}
