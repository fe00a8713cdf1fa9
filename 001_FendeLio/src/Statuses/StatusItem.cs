using System;
using System.Xml;
using FendeLio.Templates;

namespace FendeLio.Statuses
{
    /// <summary>One status of the catalogue: its name, caption, flags and template.</summary>
    public class StatusItem : ERCommonStorage
    {
        public enum EStatusItemType { Active }

        public StatusItem(object[] storage) : base(storage) { throw new NotImplementedException(); }
        public StatusItem(XmlReader reader) : base(0) { throw new NotImplementedException(); }
        public StatusItem(string name, string caption, bool? enabled, bool? forward, bool? reply) : base(0) { throw new NotImplementedException(); }
        public StatusItem(string caption, bool forward, bool reply) : base(0) { throw new NotImplementedException(); }

        protected override void EnsureDefaults() { }

        public string Name { get { throw new NotImplementedException(); } }
        public string Caption { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Enabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Forward { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool Reply { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Template Template { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public StatusItemType Type { get { throw new NotImplementedException(); } }
        public string UniqueID { get { throw new NotImplementedException(); } }
        public string RootName { get { throw new NotImplementedException(); } }
        public ERImage ImageA { get { throw new NotImplementedException(); } }
        public ERImage ImageN { get { throw new NotImplementedException(); } }

        public bool IsOfType(StatusItemType type) { throw new NotImplementedException(); }
        public bool IsStandard() { throw new NotImplementedException(); }
        public bool IsTemporary() { throw new NotImplementedException(); }
        public bool IsInStore() { throw new NotImplementedException(); }
        public bool IsActive() { throw new NotImplementedException(); }
        public bool IsActiveFromSchedule() { throw new NotImplementedException(); }
        public bool IsTypeUserChoosable() { throw new NotImplementedException(); }
        public void RemoveFromStore() { throw new NotImplementedException(); }
        public void Resync(object[] storage) { throw new NotImplementedException(); }

        public override void WriteToXml(XmlWriter writer) { throw new NotImplementedException(); }
    }

    /// <summary>A FromCalendar, FromSkype or FromSchedule root together with its current sub-status.</summary>
    public class VirtualStatusItem : StatusItem
    {
        public VirtualStatusItem(StatusItem root, StatusItem sub) : base((object[])null) { throw new NotImplementedException(); }
        public StatusItem RootStatus { get { throw new NotImplementedException(); } }
        public StatusItemType RootType { get { throw new NotImplementedException(); } }
        public StatusItem SubStatus { get { throw new NotImplementedException(); } }
    }
}
