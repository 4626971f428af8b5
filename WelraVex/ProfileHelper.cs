/*
 * Loads one controller's data from a node tree rooted at a Profile and answers lookups against it.
 * SetData resets every field, then picks the Controller whose Guid matches, flattens its controls
 * into a list, keeps its first ShiftList and the profile's first CommandList, and collects the
 * buttons used in shift selection combos. The other instance methods read only that stored state,
 * so SetData must run first. Shift and control indexes, assignment lookup by hid and command names
 * by Guid all come from that state. The static helpers work on any node passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SaiNode = Zalvazo.Common.NodeTree;

namespace WelraVex
{
    class ProfileHelper
    {
        /// <summary>
        /// Leaf controls from the chosen controller, in tree order: ControlProgrammable and
        /// ControlMouseAxis nodes found by FlattenControlList. Control(index) indexes this list.
        /// </summary>
        List<SaiNode.Schema.SD.NodeControl> m_controls = new List<SaiNode.Schema.SD.NodeControl>();
        /// <summary>
        /// Distinct ButtonHid values from every shift's selection combos; the Contains check in
        /// BuildShiftButtonList keeps duplicates out.
        /// </summary>
        List<uint> m_shiftbuttons = new List<uint>();
        string m_profilename = string.Empty;
        string m_devicename = string.Empty;

        SaiNode.Schema.SD.ShiftList m_shifts = null;
        /// <summary>
        /// Counts only Shift children of m_shifts, so valid Shift(index) arguments are 0 to
        /// m_numshifts - 1.
        /// </summary>
        int m_numshifts = 0;
        SaiNode.Schema.SD.CommandList m_commands = null;

        /// <summary>
        /// Needs both a shift list and at least one control; SetData returns this value.
        /// </summary>
        internal bool IsValid { get { return m_shifts != null && m_controls.Count > 0; } }
        internal string ProfileName { get { return m_profilename; } }
        internal string DeviceName { get { return m_devicename; } }

        internal int NumberOfShifts { get { return m_numshifts; } }
        /// <summary>
        /// Counts only Shift children and skips other node kinds. For children [Shift A, other,
        /// Shift B], index 1 returns B. A negative or too-large index never reaches zero and
        /// returns null.
        /// </summary>
        internal SaiNode.Schema.SD.Shift Shift( int index )
        {
            if( m_shifts != null )
            {
                foreach( SaiNode.Base b in m_shifts )
                {
                    SaiNode.Schema.SD.Shift n = b as SaiNode.Schema.SD.Shift;
                    if( n != null )
                    {
                        if( index == 0 )
                            return n;

                        index--;
                    }
                }
            }
            return null;
        }

        internal int NumberOfControls { get { return m_controls.Count; } }
        /// <summary>
        /// No bounds check: the List indexer throws for an index outside 0 to NumberOfControls - 1.
        /// </summary>
        internal SaiNode.Schema.SD.NodeControl Control( int index )
        {
            return m_controls[ index ];
        }

        internal bool IsShiftButton( uint hid )
        {
            foreach( uint n in m_shiftbuttons )
            {
                if( n == hid )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Searches only the first AssignmentList child. If the hid is not in it, this returns null
        /// without looking at later lists.
        /// </summary>
        internal SaiNode.Schema.SD.NodeControl GetAssignment( SaiNode.Schema.SD.Shift shift, uint hid )
        {
            if( shift != null )
            {
                foreach( SaiNode.Base b in shift )
                {
                    SaiNode.Schema.SD.AssignmentList a = b as SaiNode.Schema.SD.AssignmentList;
                    if (  a != null )
                    {
                        return GetAssignmentRecurse( a, hid );
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the first ShiftCommand child and resolves its Guid through GetCommandName. The
        /// result is null if there is no such child or no matching command.
        /// </summary>
        internal string GetShiftCommandName( SaiNode.Schema.SD.Shift shift )
        {
            if( shift != null )
            {
                foreach( SaiNode.Base b in shift )
                {
                    SaiNode.Schema.SD.ShiftCommand n = b as SaiNode.Schema.SD.ShiftCommand;
                    if (  n != null )
                    {
                        return GetCommandName( n.Command );
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depends on m_commands from SetData and returns the first Command with an equal Guid.
        /// </summary>
        internal string GetCommandName( Guid guid )
        {
            if( m_commands != null )
            {
                foreach( SaiNode.Base b in m_commands )
                {
                    SaiNode.Schema.SD.Command c = b as SaiNode.Schema.SD.Command;
                    if( c != null && c.Guid == guid )
                        return c.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Examines only the first Bands child. If no Band there has the value, it returns null
        /// even if a later Bands node would match.
        /// </summary>
        internal static SaiNode.Schema.SD.Band GetBand( SaiNode.Base control, uint value )
        {
            if( control != null )
            {
                foreach( SaiNode.Base b in control )
                {
                    SaiNode.Schema.SD.Bands l = b as SaiNode.Schema.SD.Bands;
                    if( l != null )
                    {
                        foreach( SaiNode.Base c in l )
                        {
                            SaiNode.Schema.SD.Band band = c as SaiNode.Schema.SD.Band;
                            if( band != null && band.Value == value )
                                return band;
                        }
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the fallback Guid is empty or points back to the shift itself. Otherwise the
        /// sibling shifts under shift.Parent are searched by Guid.
        /// </summary>
        internal static string GetFallbackName( SaiNode.Schema.SD.Shift shift )
        {
            if( shift != null )
            {
                if( shift.Fallback == Guid.Empty || shift.Fallback == shift.Guid )
                    return null;

                foreach( SaiNode.Base b in shift.Parent )
                {
                    SaiNode.Schema.SD.Shift n = b as SaiNode.Schema.SD.Shift;
                    if( n != null && n.Guid == shift.Fallback )
                        return n.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Everything is cleared first, so a call on a non-Profile root or a missing controller
        /// leaves the helper empty and IsValid false.
        /// </summary>
        internal bool SetData( SaiNode.Base root, Guid balias )
        {
            m_profilename = string.Empty;
            m_devicename = string.Empty;
            m_controls.Clear();
            m_shiftbuttons.Clear();
            m_numshifts = 0;
            m_shifts = null;

            m_commands = null;

            SaiNode.Schema.SD.Profile p = root as SaiNode.Schema.SD.Profile;
            if( p != null )
            {
                m_profilename = p.Name;

                // Controller lists and command lists may appear in either order among the root's
                // children.
                foreach( SaiNode.Base b in root )
                {
                    SaiNode.Schema.SD.ControllerList l = b as SaiNode.Schema.SD.ControllerList;
                    SaiNode.Schema.SD.CommandList n = b as SaiNode.Schema.SD.CommandList;

                    if( l != null )
                    {
                        foreach( SaiNode.Base c in l )
                        {
                            SaiNode.Schema.SD.Controller j = c as SaiNode.Schema.SD.Controller;
                            if( j != null && j.Guid == balias )
                            {
                                // Builds "Group (member, member)". Group "G" with members "X" and
                                // "Y" gives "G (X, Y)", and a group with no members gives "G ()".
                                m_devicename = j.Group + " (";
                                bool found = false;
                                foreach( SaiNode.Base a in j )
                                {
                                    SaiNode.Schema.SD.Member M = a as SaiNode.Schema.SD.Member;
                                    SaiNode.Schema.SD.ControlList C = a as SaiNode.Schema.SD.ControlList;
                                    SaiNode.Schema.SD.ShiftList S = a as SaiNode.Schema.SD.ShiftList;
 
                                    // Every ControlList child is flattened into the same list, so
                                    // several lists accumulate. Only the first ShiftList is kept.
                                    if( C != null )
                                        FlattenControlList( C );
                                    else if( S != null )
                                    {
                                        if( m_shifts == null )
                                        {
                                            m_shifts = S;
                                            // Must follow the assignment above, because
                                            // BuildShiftButtonList reads m_shifts.
                                            BuildShiftButtonList();
                                        }
                                    }
                                    else if( M != null )
                                    {
                                        if( found )
                                            m_devicename += ", ";
                                        m_devicename += M.Name;
                                        found = true;
                                    }
                                }
                                m_devicename += ")";
                                // Leaves only the loop over this ControllerList's controllers
                                // after the first match; other root children are still scanned.
                                break;
                            }
                        }
                    }
                    else if( n != null && m_commands == null )
                    {
                        m_commands = n;
                    }
                }

                // Stays false when no controller matched, since no controls were added.
                return IsValid;
            }
            return false;
        }

        /// <summary>
        /// Depth-first search in tree order returning the first leaf whose Hid matches. Nodes that
        /// are neither leaf type are descended into, while matched leaf types are not. A leaf with
        /// a different Hid is skipped without searching beneath it.
        /// </summary>
        SaiNode.Schema.SD.NodeControl GetAssignmentRecurse( SaiNode.Base list, uint hid )
        {
            if( list != null )
            {
                foreach( SaiNode.Base b in list )
                {
                    SaiNode.Schema.SD.ControlProgrammable a = b as SaiNode.Schema.SD.ControlProgrammable;
                    SaiNode.Schema.SD.ControlMouseAxis M = b as SaiNode.Schema.SD.ControlMouseAxis;
                    if( a == null )
                    {
                        if( M == null )
                        {
                            SaiNode.Schema.SD.NodeControl c = GetAssignmentRecurse( b, hid );
                            if( c != null )
                                return c;
                        }
                        else if( M.Hid == hid )
                        {
                            return M;
                        }
                    }
                    else if( a.Hid == hid )
                    {
                        return a;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Classifies nodes the same way as GetAssignmentRecurse, so m_controls holds the same kind
        /// of leaves that assignment lookup can return. Other nodes are recursed into and never
        /// added themselves.
        /// </summary>
        void FlattenControlList( SaiNode.Base list )
        {
            if( list != null )
            {
                foreach( SaiNode.Base b in list )
                {
                    SaiNode.Schema.SD.ControlProgrammable a = b as SaiNode.Schema.SD.ControlProgrammable;
                    SaiNode.Schema.SD.ControlMouseAxis M = b as SaiNode.Schema.SD.ControlMouseAxis;
                    if( a == null )
                    {
                        if( M == null )
                            FlattenControlList( b);
                        else
                            m_controls.Add( M );
                    }
                    else
                    {
                        m_controls.Add( a );
                    }
                }
            }
        }

        /// <summary>
        /// Walks Shift, then SelectionSet, then ButtonCombo, then ButtonHid, counting each Shift on
        /// the way. Nodes of other kinds at any level are ignored.
        /// </summary>
        void BuildShiftButtonList()
        {
            m_numshifts = 0;
            if( m_shifts != null )
            {
                foreach( SaiNode.Base b in m_shifts )
                {
                    SaiNode.Schema.SD.Shift s = b as SaiNode.Schema.SD.Shift;
                    if( s != null )
                    {
                        m_numshifts++;
                        foreach( SaiNode.Base c in s )
                        {
                            SaiNode.Schema.SD.SelectionSet n = c as SaiNode.Schema.SD.SelectionSet;
                            if( n != null )
                            {
                                foreach( SaiNode.Base d in n )
                                {
                                    SaiNode.Schema.SD.ButtonCombo h = d as SaiNode.Schema.SD.ButtonCombo;
                                    if( h != null )
                                    {
                                        foreach( SaiNode.Base e in h )
                                        {
                                            SaiNode.Schema.SD.ButtonHid l = e as SaiNode.Schema.SD.ButtonHid;
                                            if( l != null && !m_shiftbuttons.Contains( l.Value ) )
                                                m_shiftbuttons.Add( l.Value );
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
    }
}
