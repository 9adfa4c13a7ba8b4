/*
 * Contract for a group that links a platform GroupId to an Active Directory ADGuid. It carries the
 * member lists and the source descriptions that CreateGroupAction and UpdateGroupAction copy into
 * their displays.
 */
using System;
using System.Collections.Generic;

namespace MeldaRix.Client.Windows.Umt.Core.Interfaces
{
    public interface IMeldaRixActiveDirectoryGroup : IMeldaRixBaseObject, IEquatable<IMeldaRixActiveDirectoryGroup>
    {
        string GroupId { get; set; }
        string ADGuid { get; set; }
        string Name { get; set; }
        /// <summary>
        /// The three member lists are get-only, so callers edit their contents rather than
        /// replacing them.
        /// </summary>
        List<string> MeldaRixMemberIds { get; }
        List<string> MemberEmails { get; }
        List<string> ADMemberIds { get; }

        string SourceObjectDescription { get; set; }
        string SourceRuleDescription { get; set; }
    }
}
