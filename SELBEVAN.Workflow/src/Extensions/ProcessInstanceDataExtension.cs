/*
 * Reads a named entry from a ProcessInstanceData's Variables dictionary and converts it to the
 * requested type with Convert.ChangeType; one accessor throws when the name is absent, the other
 * returns the type's default.
 */
using SELBEVAN.Workflow.Models;
using System;

namespace SELBEVAN.Workflow.Extensions
{
    public static class ProcessInstanceDataExtension
    {
        public static T GetVariableByName<T>(this ProcessInstanceData data, string name)
        {
            if (!data.Variables.TryGetValue(name, out var rawValue))
            {
                throw new InvalidOperationException($"Unable to find variable named {name} in process instance data.");
            }

            // Convert.ChangeType converts between IConvertible types, for example the string "42"
            // read as int gives 42, and throws when no conversion exists.
            return (T)Convert.ChangeType(rawValue, typeof(T));
        }

        public static T GetVariableByNameOrDefault<T>(this ProcessInstanceData data, string name)
        {
            if (!data.Variables.TryGetValue(name, out var rawValue))
            {
                // A missing name yields null for reference types and zero or false for value
                // types.
                return default;
            }

            return (T)Convert.ChangeType(rawValue, typeof(T));
        }
    }
}
