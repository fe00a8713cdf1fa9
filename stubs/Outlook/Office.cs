// Stand-in for Office's command bars (Microsoft.Office.Core), which do not exist here: the
// interfaces the add-in uses and a working in-memory menu model behind them. Each explorer has
// its own CommandBars; a button's Execute() raises its Click (and then runs a built-in action).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MailStoreStandIn;
using stdole;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Each CommandBarsImpl keeps its bars in a list, each bar and popup keeps a ControlsImpl list
    /// of controls, and FindControl walks those lists depth first and returns the first match.
    /// ButtonImpl.Execute hands each Click handler to Hub.Call with one shared cancel flag; unless
    /// a handler sets it, the button's Id then goes to the builtin callback given to the
    /// constructor.
    /// </summary>
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4, msoControlPopup = 10 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1, msoButtonMixed = 2 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4, msoBarPopup = 5, msoBarMenuBar = 6 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBars : IEnumerable
    {
        CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary);
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible);
    }

    public interface CommandBar
    {
        string Name { get; set; }
        CommandBarControls Controls { get; }
        bool Visible { get; set; }
        MsoBarPosition Position { get; set; }
        int RowIndex { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        void Delete();
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
    }

    public interface CommandBarControl
    {
        MsoControlType Type { get; }
        string Caption { get; set; }
        string Tag { get; set; }
        string TooltipText { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
        bool BeginGroup { get; set; }
        int Priority { get; set; }
        void Execute();
        void Delete([Optional] object Temporary);
    }

    public interface _CommandBarButtonEvents_Event
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarButton : CommandBarControl, _CommandBarButtonEvents_Event
    {
        MsoButtonState State { get; set; }
        MsoButtonStyle Style { get; set; }
        int FaceId { get; set; }
        IPictureDisp Picture { get; set; }
        IPictureDisp Mask { get; set; }
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    sealed class CommandBarsImpl : CommandBars
    {
        internal readonly List<CommandBarImpl> bars = new List<CommandBarImpl>();
        internal readonly Action<int> builtin;

        /// <param name="builtin">runs the host's action of a built-in control, by its Id</param>
        public CommandBarsImpl(Action<int> builtin)
        {
            this.builtin = builtin;
            // Only these two built-in controls exist here, unlike Office, which starts with many
            // built-in bars and controls.
            Add("Menu Bar", MsoBarPosition.msoBarMenuBar).Controls.Add(MsoControlType.msoControlPopup, 30010).Caption = "&Help";
            CommandBarControl sendReceive = Add("Standard").Controls.Add(MsoControlType.msoControlButton, 5488);
            sendReceive.Caption = "Send/Re&ceive";
        }

        public IEnumerator GetEnumerator() { return bars.ToArray().GetEnumerator(); }

        public CommandBar Add(object Name = null, object Position = null, object MenuBar = null, object Temporary = null)
        {
            CommandBarImpl b = new CommandBarImpl(this, Arg.Given(Name) ? (string)Name : "Custom " + (bars.Count + 1));
            if (Arg.Given(Position)) b.Position = (MsoBarPosition)Convert.ToInt32(Position);
            bars.Add(b);
            return b;
        }

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            return bars.SelectMany(b => All(b.controls)).FirstOrDefault(c =>
                (!Arg.Given(Type) || (int)c.Type == Convert.ToInt32(Type)) && (!Arg.Given(Id) || c.Id == Convert.ToInt32(Id))
                && (!Arg.Given(Tag) || c.Tag == (string)Tag) && (!Arg.Given(Visible) || !Convert.ToBoolean(Visible) || c.Visible));
        }

        static IEnumerable<ControlBase> All(ControlsImpl controls)
        {
            foreach (ControlBase c in controls.list.ToArray())
            {
                yield return c;
                PopupImpl p = c as PopupImpl;
                if (p != null) foreach (ControlBase s in All(p.controls)) yield return s;
            }
        }
    }

    sealed class CommandBarImpl : CommandBar
    {
        readonly CommandBarsImpl owner;
        internal readonly ControlsImpl controls;

        public CommandBarImpl(CommandBarsImpl owner, string name)
        {
            this.owner = owner;
            Name = name;
            Visible = true;
            Position = MsoBarPosition.msoBarTop;
            controls = new ControlsImpl(owner);
        }

        public string Name { get; set; }
        public CommandBarControls Controls { get { return controls; } }
        public bool Visible { get; set; }
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public void Delete() { owner.bars.Remove(this); }
    }

    sealed class ControlsImpl : CommandBarControls
    {
        internal readonly List<ControlBase> list = new List<ControlBase>();
        readonly CommandBarsImpl root;

        public ControlsImpl(CommandBarsImpl root) { this.root = root; }

        public int Count { get { return list.Count; } }
        /// <summary>
        /// A caption string as Index throws here, because of Convert.ToInt32, unlike Office, which
        /// accepts a control's caption as well as its 1-based position.
        /// </summary>
        public CommandBarControl this[object Index] { get { return list[Convert.ToInt32(Index) - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            MsoControlType t = Arg.Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
            ControlBase c;
            // Edit, dropdown and combo box controls throw here, unlike Office, which creates them.
            if (t == MsoControlType.msoControlButton) c = new ButtonImpl(root, this);
            else if (t == MsoControlType.msoControlPopup) c = new PopupImpl(root, this);
            else throw new NotSupportedException("Only buttons and popups are supported: " + t);
            c.id = Arg.Given(Id) ? Convert.ToInt32(Id) : 1;
            int at = Arg.Given(Before) ? Convert.ToInt32(Before) - 1 : list.Count;
            list.Insert(Math.Max(0, Math.Min(at, list.Count)), c);
            return c;
        }
    }

    abstract class ControlBase : CommandBarControl
    {
        protected readonly CommandBarsImpl root;
        readonly ControlsImpl container;
        internal int id;

        protected ControlBase(CommandBarsImpl root, ControlsImpl container)
        {
            this.root = root;
            this.container = container;
            Caption = Tag = TooltipText = "";
            Enabled = Visible = true;
        }

        public int Id { get { return id; } }
        public abstract MsoControlType Type { get; }
        public string Caption { get; set; }
        public string Tag { get; set; }
        public string TooltipText { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public int Priority { get; set; }
        public virtual void Execute() { }
        public void Delete(object Temporary = null) { container.list.Remove(this); }
    }

    sealed class ButtonImpl : ControlBase, CommandBarButton
    {
        public ButtonImpl(CommandBarsImpl root, ControlsImpl container) : base(root, container) { }

        public override MsoControlType Type { get { return MsoControlType.msoControlButton; } }
        public MsoButtonState State { get; set; }
        public MsoButtonStyle Style { get; set; }
        public int FaceId { get; set; }
        public IPictureDisp Picture { get; set; }
        public IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Raises Click; unless a handler cancels, runs the built-in action of its Id.</summary>
        public override void Execute()
        {
            bool cancel = false;
            _CommandBarButtonEvents_ClickEventHandler h = Click;
            if (h != null)
                foreach (_CommandBarButtonEvents_ClickEventHandler one in h.GetInvocationList())
                    Hub.Call(() => one(this, ref cancel));
            if (!cancel && root.builtin != null) root.builtin(id);
        }
    }

    sealed class PopupImpl : ControlBase, CommandBarPopup
    {
        internal readonly ControlsImpl controls;

        public PopupImpl(CommandBarsImpl root, ControlsImpl container) : base(root, container) { controls = new ControlsImpl(root); }

        public override MsoControlType Type { get { return MsoControlType.msoControlPopup; } }
        public CommandBarControls Controls { get { return controls; } }
    }
}
