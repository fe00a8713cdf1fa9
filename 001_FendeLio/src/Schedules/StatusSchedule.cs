using System;
using System.Collections.Generic;
using System.Xml;
using FendeLio.Settings;

namespace FendeLio.Schedules
{
    /// <summary>A status switched on by a recurrence pattern.</summary>
    public class StatusSchedule : IXmlSerializable
    {
        public StatusSchedule(XmlReader reader) { throw new NotImplementedException(); }
        public StatusSchedule(RegistryFrontend reg) { throw new NotImplementedException(); }
        public void WriteToReg(RegistryFrontend reg) { throw new NotImplementedException(); }
        public void WriteToXml(XmlWriter writer) { throw new NotImplementedException(); }

        public int ID { get { throw new NotImplementedException(); } }
        public string StatusName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string StatusCaption { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public RecurrencePattern RecurrencePattern { get { throw new NotImplementedException(); } }
        public DateTimeIntervalList BuildedIntervals { get { throw new NotImplementedException(); } }
        public DateTimeIntervalList BuildedConflicts { get { throw new NotImplementedException(); } }
    }

    /// <summary>The schedules in priority order, the first one highest.</summary>
    public class StatusScheduleList
    {
        public StatusScheduleList() { throw new NotImplementedException(); }
        public StatusScheduleList(List<StatusSchedule> schedules) { throw new NotImplementedException(); }
        public StatusScheduleList(StatusScheduleList other) { throw new NotImplementedException(); }

        public int Count { get { throw new NotImplementedException(); } }
        public StatusSchedule this[int index] { get { throw new NotImplementedException(); } }
        public StatusSchedule FindByID(int id) { throw new NotImplementedException(); }
        public int FindIndexByID(int id) { throw new NotImplementedException(); }
        public int Insert(string statusName, string caption, RecurrencePattern pattern) { throw new NotImplementedException(); }
        public void Remove(int index) { throw new NotImplementedException(); }
        public void Move(int from, int to) { throw new NotImplementedException(); }
        public void CopyFrom(StatusScheduleList other) { throw new NotImplementedException(); }
        public void CopyFrom(List<StatusSchedule> schedules) { throw new NotImplementedException(); }
        public void UpdateSettings() { throw new NotImplementedException(); }
        public void RebuildIntervals() { throw new NotImplementedException(); }
        public ScheduleDateTimeIntervalList BuildedIntervals { get { throw new NotImplementedException(); } }
        public bool Dirty { get { throw new NotImplementedException(); } }
        public bool EqualTo(StatusScheduleList other) { throw new NotImplementedException(); }
        public void DetectChanges(StatusScheduleList before, out int created, out int modified, out int deleted) { throw new NotImplementedException(); }
        public void SyncWithStatuses() { throw new NotImplementedException(); }
    }

    /// <summary>The merged intervals of all schedules; each interval's Tag is its schedule's ID.</summary>
    public class ScheduleDateTimeIntervalList : DateTimeIntervalList
    {
        public DateTimeInterval FindScheduleInterval(DateTime at) { throw new NotImplementedException(); }
        public DateTimeInterval FindScheduleIntervalAfter(DateTime at) { throw new NotImplementedException(); }
    }
}
