using System;


using FendeLio;
using FendeLio.Logging;
using FendeLio.Statuses;
using FendeLio.Templates;

namespace FendeLio.Templates
{
    /// <summary>Represents a message template.</summary>
    public class Template : System.ICloneable
    {
        /// <summary>
        /// Member order fixes the slot index: Name 0, Title 1, Text 2, Version 3. Reordering
        /// changes the layout of every CommonStorage array.
        /// </summary>
        enum Prop
        {
            Name,
            Title,
            Text,
            Version
        }

        private object[] storage;
        private StatusItem statusItem;
        private static Logging.ERLogger log;

        /// <summary>Called from children</summary>
        protected Template()
        {
            if (log == null)
                log = new Logging.ERLogger(typeof(Template));

            // Four slots, one per Prop member.
            storage = new object[Enum.GetValues(typeof(Prop)).Length];
        }

        /// <summary>Creates instance.</summary>
        /// <param name="name">Message name (unique identifier).</param>
        /// <param name="title">Message title.</param>
        /// <param name="version">Template version (for future use).</param>
        /// <param name="text">Template text.</param>
        public Template(string name, string title, long version, string text)
            : this()
        {
            Name = name;
            Title = title;
            Text = text;
            // Stored as a boxed long, which the Version getter requires.
            Version = version;
        }

        /// <summary>Creates instance with version less than zero (non-standard).</summary>
        /// <param name="name">Message name (unique identifier).</param>
        /// <param name="title">Message title.</param>
        /// <param name="text">Template text.</param>
        public Template(string name, string title, string text)
            : this(name, title, -1, text)
        {
        }

        /// <summary>Creates a template based on it's storage array.</summary>
        /// <param name="stor">Template's storage array.</param>
        public Template(object[] stor)
            : this()
        {
            if (log == null)
                log = new Logging.ERLogger(typeof(Template));

            // The array is kept, not copied, so property setters write into the caller's array. It
            // needs at least four slots.
            this.storage = stor;
        }

        /// <summary>A common storage (for storing inside the <see cref="FendeLio.Statuses.StatusItem"/></summary>
        public object[] CommonStorage
        {
            get { return this.storage; }
            set { this.storage = value; }
        }

        private object this[Prop prop]
        {
            get { return storage[(int)prop]; }
            set { storage[(int)prop] = value; }
        }

        /// <summary>Name property.</summary>
        public string Name
        {
            get { return (string)this[Prop.Name]; }
            set { this[Prop.Name] = value; }
        }

        /// <summary>Template text.</summary>
        public string Text
        {
            get { return (string)this[Prop.Text]; }
            set { this[Prop.Text] = value; }
        }

        /// <summary>Subject-line.</summary>
        public string Title
        {
            get { return (string)this[Prop.Title]; }
            set { this[Prop.Title] = value; }
        }

        /// <summary>Template version (less than zero means non-standard)</summary>
        public long Version
        {
            // Unboxing needs a long in slot 3. A null or an int there throws.
            get { return (long)this[Prop.Version]; }
            set { this[Prop.Version] = value; }
        }

        /// <summary>If Version is zero or greater = true.</summary>
        public bool IsStandard()
        {
            return Version >= 0;
        }

        /// <summary>
        /// StatusItem associated with this template. This member is managed from within
        /// the <see cref="FendeLio.Statuses.StatusItem"/> class, so it's public for this purpose only. Don't set it manually,
        /// use <see cref="FendeLio.Statuses.StatusItem.LoadTemplate"/> instead.
        /// </summary>
        public StatusItem StatusItem
        {
            get { return statusItem; }
            set { statusItem = value; }
        }

        public override string ToString()
        {
            return String.Format("Template - name: {0}; title: {1}; version: {2}\nText:\n", Name, Title, Version) + Text;
        }

        /// <summary>Clone rulez! ;-)</summary>
        public object Clone()
        {
            // A shallow copy of the slots. StatusItem is not carried over to the clone.
            return new Template(storage.Clone() as object[]);
        }

        /// <summary>Copy rulez also.</summary>
        public void CopyFrom(Template src)
        {
            // Values go into this template's own array. The StatusItem reference is shared with
            // src.
            Name = src.Name;
            Title = src.Title;
            Text = src.Text;
            Version = src.Version;
            StatusItem = src.StatusItem;
        }

        /// <summary>
        /// Both do nothing in this class. ResyncStore calls Delete when the server removes an item.
        /// </summary>
        public virtual void Open() { }
        public virtual void Delete() { }
    } // class
} // ns
