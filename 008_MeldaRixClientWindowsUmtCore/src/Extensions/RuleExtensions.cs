/*
 * Rebuilds rule objects from stored rule DTOs by resolving each rule's source object, a directory
 * group or organizational unit, through a DomainWrapper. It also offers reflection checks for
 * which rule interface an object implements. Rehydrate picks the concrete generic rule type from
 * the DTO's RuleType and SourceObjectType. It then looks up the source object and records the
 * result in SourceObjectState instead of failing, and lookup exceptions are caught inside the
 * method. When a profiler is given, the steps are logged inside one "IRule.Rehydrate" transaction,
 * begun after the argument checks and ended just before returning.
 */
using System;
using System.Linq;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Rules;

namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    public static class RuleExtensions
    {
        /// <summary>
        /// Checks the runtime type's implemented interfaces through reflection, so a rule counts
        /// only if its concrete class implements IUsersRule. A null rule gives false.
        /// </summary>
        public static bool IsIUsersRule(this IRule rule)
        {
            return rule != null && rule.GetType().GetInterfaces().Contains(typeof(IUsersRule));
        }

        public static bool IsIGroupRule(this IRule rule)
        {
            return rule != null && rule.GetType().GetInterfaces().Contains(typeof(IGroupRule));
        }

        /// <summary>
        /// Returns null for a null dto, for a rule type that is neither group nor users, and for a
        /// users rule whose source type is neither "group" nor "ou". Otherwise the rule is returned
        /// even when its source object could not be resolved, so callers must check
        /// SourceObjectState. A null domain wrapper throws even when dto is null, because it is
        /// checked first.
        /// </summary>
        public static IRule Rehydrate(this RuleDto dto, DomainWrapper ad, IDiagnosticProfiler profiler = null)
        {
            if (ad == null)
            {
                throw new ArgumentNullException("ad", "[NullGuardEx] ad is null.");
            }

            // Returning here, before BeginTransaction, means no profiler transaction is left open
            // for a null dto.
            if (dto == null)
            {
                return null;
            }

            if (profiler != null)
            {
                profiler.BeginTransaction("IRule.Rehydrate");
            }

            IRule rule = null;
            // The wrapper's profiler is replaced on every call, with null included, so from here
            // on it holds this call's profiler.
            ad.Profiler = profiler;
            if (dto.IsGroupRule())
            {
                // Group rules take the four boolean flags from the dto. ProcessingOrder and
                // UserOptions are carried only by the users rules built below.
                rule = new GroupRule<MeldaRix.Lorroro.Group>(dto.RuleID, dto.AccountId, dto.Name)
                {
                    CanCreate = dto.CanCreate,
                    CanUpdate = dto.CanUpdate,
                    IsActive = dto.IsActive,
                    HasBeenScheduled = dto.HasBeenScheduled
                };

                if (profiler != null)
                {
                    profiler.AddEvent("Group Rule Constructed: {0} [{1}]", rule.Name, rule.ID);
                }

                // A group rule accepts only a "group" source, in any case. Any other source type
                // marks the rule InvalidType, but the rule is still returned.
                if (dto.SourceObjectType.Equals("group", StringComparison.OrdinalIgnoreCase))
                {
                    // Null, empty or whitespace-only ids count as NotSet with no directory lookup.
                    // For example, SourceObjectId "  " gives NotSet.
                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        rule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (profiler != null)
                        {
                            profiler.AddEvent("* Source Object Not Set");
                        }
                    }
                    else
                    {
                        // A failed lookup is caught and stored as Error, so the method still
                        // returns the rule instead of passing the exception on.
                        try
                        {
                            MeldaRix.Lorroro.Group group = ad.FindGroupByID(dto.SourceObjectId);
                            if (group == null)
                            {
                                rule.SourceObjectState = RuleSourceObjectState.NotFound;
                                if (profiler != null)
                                {
                                    profiler.AddEvent("* NULL Principal -> Group Principal not Found");
                                }
                            }
                            else
                            {
                                // SetSourceObject attaches the found group and sets the state to
                                // OK in one call.
                                rule.SetSourceObject(group, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            rule.SourceObjectState = RuleSourceObjectState.Error;
                            if (profiler != null)
                            {
                                profiler.AddEvent(ex);
                            }
                        }
                    }
                }
                else
                {
                    rule.SourceObjectState = RuleSourceObjectState.InvalidType;
                    if (profiler != null)
                    {
                        profiler.AddEvent("* Invalid Source Type");
                    }
                }
            }
            else if (dto.IsUsersRule())
            {
                // Users rules choose the generic argument from the source type. "group" builds
                // UsersRule<Group>, resolved by FindGroupByID. "ou" builds
                // UsersRule<OrganizationalUnit>, resolved by GetOUByID.
                if (dto.SourceObjectType.Equals("group", StringComparison.OrdinalIgnoreCase))
                {
                    rule = new UsersRule<MeldaRix.Lorroro.Group>(dto.RuleID, dto.AccountId, dto.Name)
                    {
                        ProcessingOrder = dto.ProcessingOrder,
                        CanCreate = dto.CanCreate,
                        CanUpdate = dto.CanUpdate,
                        IsActive = dto.IsActive,
                        HasBeenScheduled = dto.HasBeenScheduled,
                        UserOptions = dto.UserOptions
                    };

                    if (profiler != null)
                    {
                        profiler.AddEvent("Users Rule Constructed: {0} [{1}]", rule.Name, rule.ID);
                    }

                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        rule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (profiler != null)
                        {
                            profiler.AddEvent("* Source Object Not Set");
                        }
                    }
                    else
                    {
                        try
                        {
                            MeldaRix.Lorroro.Group group = ad.FindGroupByID(dto.SourceObjectId);
                            if (group == null)
                            {
                                if (profiler != null)
                                {
                                    profiler.AddEvent("* NULL Principal -> Group Principal not Found");
                                }

                                rule.SourceObjectState = RuleSourceObjectState.NotFound;
                            }
                            else
                            {
                                rule.SetSourceObject(group, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            rule.SourceObjectState = RuleSourceObjectState.Error;
                            if (profiler != null)
                            {
                                profiler.AddEvent(ex);
                            }
                        }
                    }
                }
                else if (dto.SourceObjectType.Equals("ou", StringComparison.OrdinalIgnoreCase))
                {
                    // Same NotSet / NotFound / Error / OK handling as the group branch, but the
                    // lookup goes through GetOUByID.
                    rule = new UsersRule<OrganizationalUnit>(dto.RuleID, dto.AccountId, dto.Name)
                    {
                        ProcessingOrder = dto.ProcessingOrder,
                        CanCreate = dto.CanCreate,
                        CanUpdate = dto.CanUpdate,
                        IsActive = dto.IsActive,
                        HasBeenScheduled = dto.HasBeenScheduled,
                        UserOptions = dto.UserOptions
                    };

                    if (profiler != null)
                    {
                        profiler.AddEvent("Users Rule Constructed: {0} [{1}]", rule.Name, rule.ID);
                    }

                    if (string.IsNullOrWhiteSpace(dto.SourceObjectId))
                    {
                        rule.SourceObjectState = RuleSourceObjectState.NotSet;
                        if (profiler != null)
                        {
                            profiler.AddEvent("* Source Object Not Set");
                        }
                    }
                    else
                    {
                        try
                        {
                            OrganizationalUnit ou = ad.GetOUByID(dto.SourceObjectId);
                            if (ou == null)
                            {
                                if (profiler != null)
                                {
                                    profiler.AddEvent("* NULL OU -> Organizational Unit not Found");
                                }

                                rule.SourceObjectState = RuleSourceObjectState.NotFound;
                            }
                            else
                            {
                                rule.SetSourceObject(ou, RuleSourceObjectState.OK);
                            }
                        }
                        catch (Exception ex)
                        {
                            rule.SourceObjectState = RuleSourceObjectState.Error;
                            if (profiler != null)
                            {
                                profiler.AddEvent(ex);
                            }
                        }
                    }
                }
                else
                {
                    // No rule is built for any other source type, so rule stays null and null is
                    // returned. There is no InvalidType state to record, unlike the group rule
                    // branch.
                    if (profiler != null)
                    {
                        profiler.AddEvent("* Invalid Source Type");
                    }
                }
            }
            else
            {
                // An unrecognised RuleType also leaves rule null, and only the profiler event
                // records it.
                if (profiler != null)
                {
                    profiler.AddEvent("* INVALID RULE TYPE");
                }
            }

            if (profiler != null)
            {
                // Ends the transaction under the same name it was begun with.
                profiler.EndTransaction("IRule.Rehydrate");
            }

            return rule;
        }
    }
}
