using System;
using System.Xml;
using FendeLio.Templates;

namespace FendeLio.Statuses
{
    /// <summary>
    /// One status of the catalogue. Storage slots: 0 Name (system name, unique), 1 Caption,
    /// 2 Enabled, 3 Forward, 4 Reply, 5 Type (StatusItemType as int), 6 the template's own
    /// object[] (Template.CommonStorage) nested in the status. A removed status keeps only its
    /// Name, which tells the other process to remove it too (ACStatusStore.ResyncStore).
    /// </summary>
    public class StatusItem : ERCommonStorage
    {
        protected enum Prop { Name, Caption, Enabled, Forward, Reply, Type, Template }

        /// <summary>Type masks as the tray program names them.</summary>
        public static class EStatusItemType
        {
            public const StatusItemType Active = StatusItemType.Standard_Menu;
        }

        private Template template;
        internal StatusStore store;
        internal bool temporary;

        public StatusItem(object[] storage) : base(storage) { }

        public StatusItem(XmlReader reader) : base(Enum.GetValues(typeof(Prop)).Length)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "status");
            SetStorage((int)Prop.Name, reader.GetAttribute("name"));
            SetIfNonNull((int)Prop.Caption, reader.GetAttribute("caption"));
            SetIfNonNull((int)Prop.Enabled, XmlBool(reader.GetAttribute("enabled")));
            SetIfNonNull((int)Prop.Forward, XmlBool(reader.GetAttribute("forward")));
            SetIfNonNull((int)Prop.Reply, XmlBool(reader.GetAttribute("reply")));
            ERUtils.XmlSkipElement(reader);
            EnsureDefaults();
        }

        public StatusItem(string name, string caption, bool? enabled, bool? forward, bool? reply)
            : base(Enum.GetValues(typeof(Prop)).Length)
        {
            SetStorage((int)Prop.Name, name);
            SetIfNonNull((int)Prop.Caption, caption);
            SetIfNonNull((int)Prop.Enabled, enabled);
            SetIfNonNull((int)Prop.Forward, forward);
            SetIfNonNull((int)Prop.Reply, reply);
            EnsureDefaults();
        }

        /// <summary>A new user-defined status under a generated system name.</summary>
        public StatusItem(string caption, bool forward, bool reply)
            : this("Usr_" + Guid.NewGuid().ToString("N"), caption, true, forward, reply) { }

        private static bool? XmlBool(string s)
        {
            return String.IsNullOrEmpty(s) ? (bool?)null : XmlConvert.ToBoolean(s);
        }

        /// <summary>Missing slots take the catalogue's defaults for the name (StatusStore.DefaultOf).</summary>
        protected override void EnsureDefaults()
        {
            string name = (string)CommonStorage[(int)Prop.Name];
            if (name == null)
                return;     // the name is set after the base constructor
            StatusStore.DefaultStatus def = StatusStore.DefaultOf(name);
            EnsureNonNullDefault((int)Prop.Caption, def != null ? def.Caption : name);
            EnsureNonNullDefault((int)Prop.Enabled, true);
            EnsureNonNullDefault((int)Prop.Forward, def != null ? def.Reply : false);
            EnsureNonNullDefault((int)Prop.Reply, def != null ? def.Reply : true);
            EnsureNonNullDefault((int)Prop.Type, (int)(def != null ? def.Type : StatusItemType.UserDefined));
        }

        /// <summary>Slot access for VirtualStatusItem, which reads its sub-status through it.</summary>
        internal object Slot(int i) { return this[i]; }

        public string Name { get { return (string)this[(int)Prop.Name]; } }
        public string Caption { get { return (string)this[(int)Prop.Caption]; } set { this[(int)Prop.Caption] = value; } }
        public bool Enabled { get { return true.Equals(this[(int)Prop.Enabled]); } set { this[(int)Prop.Enabled] = value; } }
        public bool Forward { get { return true.Equals(this[(int)Prop.Forward]); } set { this[(int)Prop.Forward] = value; } }
        public bool Reply { get { return true.Equals(this[(int)Prop.Reply]); } set { this[(int)Prop.Reply] = value; } }

        public StatusItemType Type
        {
            get { object t = this[(int)Prop.Type]; return t == null ? StatusItemType.Unknown : (StatusItemType)(int)t; }
        }

        /// <summary>
        /// The template object stays with this process; its storage is nested in slot 6 without a
        /// modified event. Without an object, a template sent by the other process is wrapped.
        /// </summary>
        public virtual Template Template
        {
            get
            {
                object[] stor = CommonStorage[(int)Prop.Template] as object[];
                if (template == null && stor != null)
                    template = new Template(stor);
                return template;
            }
            set
            {
                template = value;
                SetStorage((int)Prop.Template, value == null ? null : value.CommonStorage);
                if (value != null)
                    value.StatusItem = this;
            }
        }

        /// <summary>Identifies what is shown: the name, for a virtual item root and sub-status.</summary>
        public virtual string UniqueID { get { return Name; } }
        /// <summary>The name of the status the menus tick: the root of a virtual item, else the name.</summary>
        public virtual string RootName { get { return Name; } }
        /// <summary>Image with auto-reply or forwarding on (the _Fw variant).</summary>
        public ERImage ImageA { get { return new ERImage(StatusStore.ImageOf(RootName) + 1); } }
        /// <summary>Image without them.</summary>
        public ERImage ImageN { get { return new ERImage(StatusStore.ImageOf(RootName)); } }

        public bool IsOfType(StatusItemType type) { return (Type & type) == type; }
        public bool IsStandard() { return !IsOfType(StatusItemType.UserDefined); }
        public bool IsTemporary() { return temporary; }
        /// <summary>In a store, also as a temporary status.</summary>
        public bool IsInStore() { return store != null; }
        public bool IsTypeUserChoosable()
        {
            return (Type & (StatusItemType.Standard_Menu | StatusItemType.UserDefined)) != 0 && !IsOfType(StatusItemType.Hidden);
        }

        /// <summary>Active by itself, as the root or as the sub-status of the active virtual status.</summary>
        public bool IsActive()
        {
            StatusItem active = store == null ? null : store.ActiveStatus;
            VirtualStatusItem v = active as VirtualStatusItem;
            return active == this || (v != null && (v.RootStatus == this || (v.SubStatus == this && !IsActiveFromSchedule())));
        }

        /// <summary>The sub-status the schedule made active.</summary>
        public bool IsActiveFromSchedule()
        {
            VirtualStatusItem v = store == null ? null : store.ActiveStatus as VirtualStatusItem;
            return v != null && v.SubStatus == this && v.RootName == StatusStore.STATUS_ITEM_FROMSCHEDULE;
        }

        public void RemoveFromStore()
        {
            if (store == null)
                return;
            if (temporary)
                store.RemoveTemporary(this);
            else
                store.Remove(this);
        }

        /// <summary>Leaves only the name (the row that means "removed").</summary>
        internal void Clear() { Dispose(1); }

        /// <summary>
        /// Takes the values of a row from the other process, one modified event for all. The
        /// template slot is taken only while this process has no template object of its own.
        /// </summary>
        public void Resync(object[] storage)
        {
            bool modified = false;
            for (int i = 1; i < Size && i < storage.Length; i++)
            {
                if (i == (int)Prop.Template && (template != null || storage[i] == null))
                    continue;
                if (!Equals(CommonStorage[i], storage[i]))
                {
                    SetStorage(i, storage[i]);
                    modified = true;
                }
            }
            if (modified)
                FireModifiedEvent();
        }

        public override void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("status");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("caption", Caption);
            writer.WriteAttributeString("enabled", XmlConvert.ToString(Enabled));
            writer.WriteAttributeString("forward", XmlConvert.ToString(Forward));
            writer.WriteAttributeString("reply", XmlConvert.ToString(Reply));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A FromCalendar, FromSkype or FromSchedule root together with its current sub-status
    /// (null while the provider has not reported one). Name, Caption and Type come from the root
    /// ("root: sub" as caption); Enabled, Reply, Forward and Template from the sub-status.
    /// </summary>
    public class VirtualStatusItem : StatusItem
    {
        private readonly StatusItem root;
        private readonly StatusItem sub;

        public VirtualStatusItem(StatusItem root, StatusItem sub) : base(new object[Enum.GetValues(typeof(Prop)).Length])
        {
            this.root = root;
            this.sub = sub;
            store = root.store;
        }

        public StatusItem RootStatus { get { return root; } }
        public StatusItemType RootType { get { return StatusStore.VirtualName2Type(root.Name); } }
        public StatusItem SubStatus { get { return sub; } }

        public override string UniqueID { get { return root.Name + "\\" + (sub == null ? "" : sub.Name); } }
        public override string RootName { get { return root.Name; } }

        public override Template Template
        {
            get { return sub == null ? null : sub.Template; }
            set { if (sub != null) sub.Template = value; }
        }

        protected override object this[int i]
        {
            get
            {
                switch ((Prop)i)
                {
                    case Prop.Name: return root.Name;
                    case Prop.Caption: return sub == null ? root.Caption : root.Caption + ": " + sub.Caption;
                    case Prop.Type: return (int)(StatusItemType.Virtual | RootType);
                    default: return sub == null ? null : sub.Slot(i);
                }
            }
            set { }
        }
    }
}
