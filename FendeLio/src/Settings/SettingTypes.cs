/*
 * Contracts for one setting value: read, set, initialize or alter it, test whether it is the
 * default, and track alteration; ISetting also exposes a common storage object.
 */
using FendeLio.Schedules;
using FendeLio.Statuses;
using FendeLio.Messages;
using FendeLio.Accounts;
using FendeLio.Templates;
using FendeLio.Utilities;

namespace FendeLio.Settings
{
    public interface IBaseSetting
    {
        bool WasAltered { get; set; }

        bool IsDefault();
        void InitValue(object value);
        void AlterValue(object value);
        void SetValue(object value);
        object GetValue();
    }

    public interface ISetting : IBaseSetting
    {
        object CommonStorage { get; }
    }
}
