/*
 * Extension helpers for rule processing: matching users by shared email addresses, appending
 * string lists, maps and domain configs to a JsonTextWriter, testing which rule interface a rule
 * implements, and rebuilding a live rule from a stored RuleDto. Rehydrate is the main path. It
 * picks the rule class from the DTO's rule kind and source object type. It then looks up the
 * source object through the DomainWrapper and records the outcome as a RuleSourceObjectState
 * instead of letting lookup errors escape. When a profiler is passed, each decision is logged as
 * an event within an IRule.Rehydrate transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Holds no state; every member is a static extension method.
    /// </summary>
    public static class SyncHelper
    {
        /// <summary>
        /// Determines if two SfadiUser instances share any email address.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool IsPossibleMatch(this SfadiUser x, SfadiUser y)
        {
            // A null on either side means no match. Comparison ignores case, so Ann@X and ann@x
            // count as shared, and one shared address is enough.
            if (x == null || y == null) return false;
            return x.EmailAddressList.Intersect(y.EmailAddressList, StringComparer.OrdinalIgnoreCase).Any();
        }

        /// <summary>
        /// Appends a JSON array from a list of strings.
        /// </summary>
        /// <param name="stringValues"></param>
        /// <param name="writer"></param>
        /// <returns></returns>
        public static JsonTextWriter AppendJson(this JsonTextWriter writer, IEnumerable<string> stringValues)
        {
            // A null writer or null list writes nothing; the writer is returned either way so
            // calls can be chained.
            if (writer != null && stringValues != null)
            {
                writer.WriteStartArray();
                // Each value becomes one string element, and a null entry becomes JSON null.
                foreach (var name in stringValues) writer.WriteValue(name);
                writer.WriteEndArray();
            }
            return writer;
        }

        /// <summary>
        /// Appends a JSON object from a list of key-value pairs.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="writer"></param>
        /// <returns></returns>
        public static JsonTextWriter AppendJson(this JsonTextWriter writer, Dictionary<string, string> values)
        {
            if (writer != null && values != null)
            {
                // Serializes the whole map with JsonConvert and inserts the text with WriteRaw, so
                // a key a mapped to 1 appears as {"a":"1"}. WriteRaw adds the text without going
                // through the writer's token methods.
                writer.WriteRaw(JsonConvert.SerializeObject(values));
            }
            return writer;
        }

        /// <summary>
        /// Appends a JSON representation of DomainConfig[].
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static JsonTextWriter AppendJson(this JsonTextWriter writer, DomainConfig[] values)
        {
            if (writer != null && values != null)
            {
                // Uses the same raw insertion for the DomainConfig array, relying on JsonConvert's
                // default serialization of each element.
                writer.WriteRaw(JsonConvert.SerializeObject(values));
            }
            return writer;
        }

        /// <summary>
        /// Determines if the <see cref="IRule" /> instance is of the <see cref="IUsersRule" /> type.
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static bool IsIUsersRule(this IRule rule)
        {
            if (rule == null) return false;
            // Checks every interface the runtime type implements, inherited ones included, so a
            // rule whose base class implements IUsersRule also counts.
            return rule.GetType().GetInterfaces().Contains(typeof(IUsersRule));
        }

        /// <summary>
        /// Determines if the <see cref="IRule" /> instance is of the <see cref="IGroupRule" /> type.
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static bool IsIGroupRule(this IRule rule)
        {
            if (rule == null) return false;
            // Uses the same reflection test as IsIUsersRule, here for IGroupRule; a null rule
            // gives false.
            return rule.GetType().GetInterfaces().Contains(typeof(IGroupRule));
        }

        /// <summary>
        /// Converts a <see cref="RuleDto"/> to a <see cref="IRule" />.
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="ad"></param>
        /// <param name="profiler"></param>
        /// <returns></returns>
        public static IRule Rehydrate(this RuleDto dto, DomainWrapper ad, IDiagnosticProfiler profiler = null)
        {
            // Profiling is optional, and every profiler call below is guarded by this flag.
            bool doProfiling = (profiler != null);
            if (doProfiling) profiler.BeginTransaction("IRule.Rehydrate");

            // A missing DTO or domain wrapper gives null rather than an exception.
            if (dto == null) return null;
            if (ad == null) return null;

            IRule actualRule = null;
            // The wrapper is given this profiler, even when it is null, before the group and OU
            // lookups below.
            ad.Profiler = profiler;
            // A group rule is built before its source type is checked, so a group rule with a
            // wrong source type is still returned, marked InvalidType.
            if (dto.IsGroupRule())
            {
                actualRule = new GroupRule<Group>(dto.RuleID, dto.AccountId, dto.Name, dto.IsActive, dto.HasBeenScheduled) { CanCreate = dto.CanCreate, CanUpdate = dto.CanUpdate };
                if (doProfiling) profiler.AddEvent("Group Rule Constructed: {0} [{1}]", actualRule.Name, actualRule.ID);
                // Group rules accept only a group source, matched without regard to case.
                if (dto.SourceObjectType.Equals("group", StringComparison.OrdinalIgnoreCase))
                {
                    // A blank ID is recorded as NotSet and no lookup is made.
                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        actualRule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (doProfiling) profiler.AddEvent("* Source Object Not Set");
                    }
                    else
                    {
                        // Lookup failures are caught and recorded as Error, so one bad rule does
                        // not stop rehydration; the exception is logged only when profiling.
                        try
                        {
                            // load the object with the specified object ID
                            var grp = ad.FindGroupByID(dto.SourceObjectId);
                            // A null result means the ID matched no group, which is recorded as
                            // NotFound.
                            if (grp == null)
                            {
                                actualRule.SourceObjectState = RuleSourceObjectState.NotFound;
                                if (doProfiling) profiler.AddEvent("* NULL Principal -> Group Principal not Found");
                            }
                            else
                            {
                                // SetSourceObject attaches the group together with the OK state.
                                actualRule.SetSourceObject(grp, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            actualRule.SourceObjectState = RuleSourceObjectState.Error;
                            if (doProfiling) profiler.AddEvent(ex);
                        }
                    }
                }
                else
                {
                    actualRule.SourceObjectState = RuleSourceObjectState.InvalidType;
                    if (doProfiling) profiler.AddEvent("* Invalid Source Type");
                }
            }
            else if (dto.IsUsersRule())
            {
                // A users rule takes its users from either a group or an OU, and the source type
                // picks the generic argument. CanChangeQuota defaults to true when the DTO leaves
                // it null.
                if (dto.SourceObjectType.Equals("group", StringComparison.OrdinalIgnoreCase))
                {
                    actualRule = new UsersRule<Group>(dto.RuleID, dto.AccountId, dto.Name, dto.IsActive, dto.HasBeenScheduled) { CanCreate = dto.CanCreate, CanUpdate = dto.CanUpdate, UserOptions = dto.UserOptions, CanChangeQuota = dto.CanChangeQuota ?? true, QuotaSettings = dto.QuotaSettings };
                    if (doProfiling) profiler.AddEvent("Users Rule Constructed: {0} [{1}]", actualRule.Name, actualRule.ID);
                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        actualRule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (doProfiling) profiler.AddEvent("* Source Object Not Set");
                    }
                    else
                    {
                        try
                        {
                            // load the object with the specified object ID
                            var grp = ad.FindGroupByID(dto.SourceObjectId);
                            if (grp == null)
                            {
                                if (doProfiling) profiler.AddEvent("* NULL Principal -> Group Principal not Found");
                                actualRule.SourceObjectState = RuleSourceObjectState.NotFound;
                            }
                            else
                            {
                                actualRule.SetSourceObject(grp, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            actualRule.SourceObjectState = RuleSourceObjectState.Error;
                            if (doProfiling) profiler.AddEvent(ex);
                        }
                    }
                }
                else if (dto.SourceObjectType.Equals("ou", StringComparison.OrdinalIgnoreCase))
                {
                    // Uses the same settings as the group case but with an OU source, which is
                    // looked up through GetOUByID instead.
                    actualRule = new UsersRule<OrganizationalUnit>(dto.RuleID, dto.AccountId, dto.Name, dto.IsActive, dto.HasBeenScheduled) { CanCreate = dto.CanCreate, CanUpdate = dto.CanUpdate, UserOptions = dto.UserOptions, CanChangeQuota = dto.CanChangeQuota ?? true, QuotaSettings = dto.QuotaSettings };
                    if (doProfiling) profiler.AddEvent("Users Rule Constructed: {0} [{1}]", actualRule.Name, actualRule.ID);
                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        actualRule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (doProfiling) profiler.AddEvent("* Source Object Not Set");
                    }
                    else
                    {
                        try
                        {
                            // load the object with the specified object ID
                            var ou = ad.GetOUByID(dto.SourceObjectId);
                            if (ou == null)
                            {
                                if (doProfiling) profiler.AddEvent("* NULL OU -> Organizational Unit not Found");
                                actualRule.SourceObjectState = RuleSourceObjectState.NotFound;
                            }
                            else
                            {
                                actualRule.SetSourceObject(ou, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            actualRule.SourceObjectState = RuleSourceObjectState.Error;
                            if (doProfiling) profiler.AddEvent(ex);
                        }
                    }
                }
                else
                {
                    // For any other source type no rule is built and null is returned, so unlike a
                    // group rule there is no InvalidType rule to report.
                    if (doProfiling) profiler.AddEvent("* Invalid Source Type");
                }
            }
            else if (doProfiling)
            {
                // A DTO that is neither rule kind also returns null.
                profiler.AddEvent("* INVALID RULE TYPE");
            }

            // Closes the transaction opened at the top on every path that reaches this point.
            if (doProfiling) profiler.EndTransaction("IRule.Rehydrate");
            return actualRule;
        }
    }
}
