using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using FendeLio.Settings;
using FendeLio.Statuses;

namespace FendeLio.Schedules
{
    /// <summary>A status switched on by a recurrence pattern.</summary>
    public class StatusSchedule : IXmlSerializable
    {
        private int m_nID;
        private string m_sStatusName;
        private string m_sStatusCaption;
        private RecurrencePattern m_oRP;
        private DateTimeIntervalList m_lstIntervals = new DateTimeIntervalList();
        private DateTimeIntervalList m_lstConflicts = new DateTimeIntervalList();
        internal StatusScheduleList Owner;

        internal StatusSchedule(int id, string statusName, string caption, RecurrencePattern pattern)
        {
            m_nID = id;
            m_sStatusName = statusName;
            m_sStatusCaption = caption;
            m_oRP = pattern;
        }

        /// <summary>A clone: same ID, a copy of the pattern.</summary>
        internal StatusSchedule(StatusSchedule other)
            : this(other.m_nID, other.m_sStatusName, other.m_sStatusCaption, new RecurrencePattern(other.m_oRP)) { }

        public StatusSchedule(XmlReader reader)
        {
            ERUtils.XmlVerifyCurrentElement(reader, "schedule");
            int depth = reader.Depth;
            m_nID = int.Parse(reader.GetAttribute("id"));
            m_sStatusName = reader.GetAttribute("status");
            m_sStatusCaption = reader.GetAttribute("caption");
            ERUtils.XmlMoveToNext(reader);
            m_oRP = new RecurrencePattern(reader);
            ERUtils.XmlReadUpToElementEnd(reader, depth);
        }

        /// <summary>Reads the schedule from its own subkey; the pattern's values sit beside its own.</summary>
        public StatusSchedule(RegistryFrontend reg)
        {
            m_nID = reg.GetInt("ID") ?? 0;
            m_sStatusName = reg.GetString("StatusName");
            m_sStatusCaption = reg.GetString("StatusCaption");
            m_oRP = new RecurrencePattern(reg);
        }

        public void WriteToReg(RegistryFrontend reg)
        {
            reg.SetInt("ID", m_nID);
            reg.SetString("StatusName", m_sStatusName);
            reg.SetString("StatusCaption", m_sStatusCaption);
            m_oRP.WriteToReg(reg);
        }

        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("schedule");
            writer.WriteAttributeString("id", m_nID.ToString());
            writer.WriteAttributeString("status", m_sStatusName);
            if (m_sStatusCaption != null)
                writer.WriteAttributeString("caption", m_sStatusCaption);
            m_oRP.WriteToXml(writer);
            writer.WriteEndElement();
        }

        public int ID { get { return m_nID; } internal set { m_nID = value; } }
        public string StatusName { get { return m_sStatusName; } set { m_sStatusName = value; } }
        /// <summary>The caption of a user status; null for the built-in ones.</summary>
        public string StatusCaption { get { return m_sStatusCaption; } set { m_sStatusCaption = value; } }
        /// <summary>Edited in place; the owning list notices the change (see <see cref="StatusScheduleList.Dirty"/>).</summary>
        public RecurrencePattern RecurrencePattern { get { return m_oRP; } }

        /// <summary>The parts of this schedule's occurrences that no schedule of higher priority covers.</summary>
        public DateTimeIntervalList BuildedIntervals { get { Rebuild(); return m_lstIntervals; } }
        /// <summary>The parts of this schedule's occurrences that schedules of higher priority take.</summary>
        public DateTimeIntervalList BuildedConflicts { get { Rebuild(); return m_lstConflicts; } }

        private void Rebuild()
        {
            if (Owner == null)
                StatusScheduleList.BuildIntervals(new StatusSchedule[] { this }, new ScheduleDateTimeIntervalList());
            else if (Owner.Dirty)
                Owner.RebuildIntervals();
        }

        internal void SetBuilded(DateTimeIntervalList intervals, DateTimeIntervalList conflicts)
        {
            m_lstIntervals = intervals;
            m_lstConflicts = conflicts;
        }

        /// <summary>Same status and the same pattern.</summary>
        internal bool SameContent(StatusSchedule other)
        {
            return m_sStatusName == other.m_sStatusName && m_sStatusCaption == other.m_sStatusCaption
                && m_oRP.EqualTo(other.m_oRP);
        }
    }

    /// <summary>The schedules in priority order, the first one highest.</summary>
    public class StatusScheduleList
    {
        private List<StatusSchedule> m_lst = new List<StatusSchedule>();
        private int m_nNextID = 1;
        private ScheduleDateTimeIntervalList m_lstIntervals;
        private string m_sBuildedSignature;
        private DateTime m_dtBuilded;

        public StatusScheduleList() { }

        /// <summary>Clones of the settings' schedules; missing or repeated IDs get new ones.</summary>
        public StatusScheduleList(List<StatusSchedule> schedules)
        {
            CopyFrom(schedules);
            foreach (StatusSchedule s in m_lst)
                if (s.ID <= 0 || FindIndexByID(s.ID) != m_lst.IndexOf(s))
                    s.ID = m_nNextID++;
        }

        /// <summary>A deep copy; the clones keep their IDs.</summary>
        public StatusScheduleList(StatusScheduleList other)
        {
            CopyFrom(other);
        }

        public int Count { get { return m_lst.Count; } }
        public StatusSchedule this[int index] { get { return m_lst[index]; } }

        public StatusSchedule FindByID(int id)
        {
            int i = FindIndexByID(id);
            return i < 0 ? null : m_lst[i];
        }

        public int FindIndexByID(int id)
        {
            return m_lst.FindIndex(delegate(StatusSchedule s) { return s.ID == id; });
        }

        /// <summary>Adds a schedule at the top (highest priority) with a new ID; returns its index, 0.</summary>
        public int Insert(string statusName, string caption, RecurrencePattern pattern)
        {
            StatusSchedule s = new StatusSchedule(m_nNextID++, statusName, caption, pattern);
            s.Owner = this;
            m_lst.Insert(0, s);
            return 0;
        }

        public void Remove(int index)
        {
            m_lst[index].Owner = null;
            m_lst.RemoveAt(index);
        }

        public void Move(int from, int to)
        {
            StatusSchedule s = m_lst[from];
            m_lst.RemoveAt(from);
            m_lst.Insert(to, s);
        }

        public void CopyFrom(StatusScheduleList other)
        {
            CopyFrom(other.m_lst);
            m_nNextID = Math.Max(m_nNextID, other.m_nNextID);
        }

        public void CopyFrom(List<StatusSchedule> schedules)
        {
            foreach (StatusSchedule s in m_lst)
                s.Owner = null;
            m_lst.Clear();
            foreach (StatusSchedule s in schedules)
            {
                StatusSchedule c = new StatusSchedule(s);
                c.Owner = this;
                m_lst.Add(c);
                m_nNextID = Math.Max(m_nNextID, s.ID + 1);
            }
        }

        /// <summary>Writes copies of the schedules into the application's settings when they differ.</summary>
        public void UpdateSettings()
        {
            SettingStore settings = FendeLio.Application.FendeLioApp.Instance == null ? null : FendeLio.Application.FendeLioApp.Instance.Settings;
            if (settings == null || EqualTo(new StatusScheduleList(settings.StatusSchedules.Value)))
                return;
            List<StatusSchedule> lst = new List<StatusSchedule>(m_lst.Count);
            foreach (StatusSchedule s in m_lst)
                lst.Add(new StatusSchedule(s));
            settings.StatusSchedules.Value = lst;
        }

        /// <summary>
        /// Builds every schedule's intervals and conflicts from today on: the schedules are taken in
        /// priority order, and each occurrence loses the parts already held by the ones before.
        /// </summary>
        public void RebuildIntervals()
        {
            m_lstIntervals = new ScheduleDateTimeIntervalList();
            BuildIntervals(m_lst, m_lstIntervals);
            m_sBuildedSignature = Signature();
            m_dtBuilded = DateTime.Today;
        }

        internal static void BuildIntervals(IEnumerable<StatusSchedule> schedules, ScheduleDateTimeIntervalList taken)
        {
            DateTime dtFrom = DateTools.NowNoSeconds;
            foreach (StatusSchedule s in schedules)
            {
                DateTimeIntervalList intervals = new DateTimeIntervalList();
                DateTimeIntervalList conflicts = new DateTimeIntervalList();
                DateTimeIntervalList occurrences = s.RecurrencePattern.GetOccurrencesEx(dtFrom, null, null, false, true);
                occurrences.Sort();
                foreach (DateTimeInterval occ in occurrences)
                {
                    DateTimeIntervalList parts = new DateTimeIntervalList();
                    parts.Add(occ);
                    foreach (DateTimeInterval t in taken.FindOverlapping(occ))
                    {
                        DateTimeIntervalList rest = new DateTimeIntervalList();
                        foreach (DateTimeInterval p in parts)
                        {
                            DateTimeInterval x = DateTimeInterval.GetInterception(p, t);
                            if (x == null) { rest.Add(p); continue; }
                            // An overlap with the schedule's own earlier occurrence is no conflict.
                            if ((int)t.Tag != s.ID) conflicts.Add(x);
                            rest.AddRange(DateTimeInterval.GetSubstraction(p, t));
                        }
                        parts = rest;
                    }
                    foreach (DateTimeInterval p in parts)
                    {
                        p.Tag = s.ID;
                        intervals.Add(p);
                        taken.SortedInsert(p);
                    }
                }
                intervals.Sort();
                conflicts.Merge();
                s.SetBuilded(intervals, conflicts);
            }
        }

        /// <summary>All schedules' intervals, each tagged with its schedule's ID (a boxed int).</summary>
        public ScheduleDateTimeIntervalList BuildedIntervals
        {
            get
            {
                if (Dirty)
                    RebuildIntervals();
                return m_lstIntervals;
            }
        }

        /// <summary>True when the intervals were not built today or the schedules changed since.</summary>
        public bool Dirty
        {
            get { return m_lstIntervals == null || m_dtBuilded != DateTime.Today || m_sBuildedSignature != Signature(); }
        }

        private string Signature()
        {
            StringBuilder sb = new StringBuilder();
            foreach (StatusSchedule s in m_lst)
                sb.Append(s.ID).Append(':').Append(s.RecurrencePattern.ToBinaryString()).Append(';');
            return sb.ToString();
        }

        /// <summary>Same schedules (IDs, statuses, patterns) in the same order.</summary>
        public bool EqualTo(StatusScheduleList other)
        {
            if (other == null || other.Count != Count)
                return false;
            for (int i = 0; i < Count; ++i)
                if (m_lst[i].ID != other.m_lst[i].ID || !m_lst[i].SameContent(other.m_lst[i]))
                    return false;
            return true;
        }

        /// <summary>Counts, by ID, the schedules added, changed and removed since <paramref name="before"/>.</summary>
        public void DetectChanges(StatusScheduleList before, out int created, out int modified, out int deleted)
        {
            created = modified = deleted = 0;
            foreach (StatusSchedule s in m_lst)
            {
                StatusSchedule old = before.FindByID(s.ID);
                if (old == null) created++;
                else if (!s.SameContent(old)) modified++;
            }
            foreach (StatusSchedule old in before.m_lst)
                if (FindIndexByID(old.ID) < 0) deleted++;
        }

        /// <summary>
        /// Points each schedule at an existing status: one whose status is gone but which names a
        /// status by its caption takes that status's name; the others are removed.
        /// </summary>
        public void SyncWithStatuses()
        {
            StatusStore statuses = FendeLio.Application.FendeLioApp.Instance.Statuses;
            for (int i = m_lst.Count - 1; i >= 0; --i)
            {
                StatusSchedule s = m_lst[i];
                if (statuses.ContainsItem(s.StatusName))
                    continue;
                StatusItem item = s.StatusName == null ? null : statuses.FindItem(s.StatusName);
                if (item != null && statuses.ContainsItem(item.Name))
                    s.StatusName = item.Name;
                else
                    Remove(i);
            }
        }
    }

    /// <summary>The merged intervals of all schedules; each interval's Tag is its schedule's ID.</summary>
    public class ScheduleDateTimeIntervalList : DateTimeIntervalList
    {
        /// <summary>The interval that holds the given time, or null.</summary>
        public DateTimeInterval FindScheduleInterval(DateTime at)
        {
            int i = SortedFind(at, true);
            return i < 0 ? null : this[i];
        }

        /// <summary>The first interval that starts after the given time, or null.</summary>
        public DateTimeInterval FindScheduleIntervalAfter(DateTime at)
        {
            int iNext, iPrev;
            SortedFind(at, out iNext, out iPrev, true);
            return iNext < 0 ? null : this[iNext];
        }

        /// <summary>The intervals that overlap the given one, in order.</summary>
        internal List<DateTimeInterval> FindOverlapping(DateTimeInterval dti)
        {
            List<DateTimeInterval> res = new List<DateTimeInterval>();
            int iNext, iPrev;
            int i = SortedFind(dti.Start, out iNext, out iPrev, true);
            for (i = i >= 0 ? i : (iNext >= 0 ? iNext : Count); i < Count && (dti.NoEnd || this[i].Start < dti.End); ++i)
                res.Add(this[i]);
            return res;
        }
    }
}
