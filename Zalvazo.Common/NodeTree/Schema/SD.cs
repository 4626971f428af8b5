/*
 * Typed node classes of the profile tree. Each property goes through Base's Get and Set, so it is
 * a named text value, and a read returns the stated default when the value is absent. StaticTag
 * constants equal the class names, which lets callers find children by tag, and the CreateNode
 * factories build them. Controls lists, Template and Index live in memory only and are not stored
 * as properties. UpdateFallbacks and FindProgrammableControl walk the tree.
 */
using System;
using System.Collections.Generic;

namespace Zalvazo.Common.NodeTree.Schema.SD
{
	public class Profile : Base
	{
		public Profile(Base parent) : base(parent) { }

		public int Version
		{
			get { return Get("Version", 0); }
			set { Set("Version", value); }
		}
	}

	public class ControllerList : Base
	{
		public const string StaticTag = "ControllerList";
		public ControllerList(Base parent) : base(parent) { }
		/// <summary>
		/// The new node becomes the last child of parent through the Base constructor.
		/// </summary>
		public static ControllerList CreateNode(Base parent) { return new ControllerList(parent); }
	}

	public class Controller : Base
	{
		public const string StaticTag = "Controller";
		public Controller(Base parent) : base(parent) { }

		public Guid Guid
		{
			// Reads as Guid.Empty while no Guid property is set.
			get { return Get("Guid", Guid.Empty); }
			set { Set("Guid", value); }
		}

		public string Group
		{
			get { return Get<string>("Group", null); }
			set { Set("Group", value); }
		}
	}

	public class Member : Base
	{
		public Member(Base parent) : base(parent) { }
	}

	public class ControlList : Base
	{
		public const string StaticTag = "ControlList";
		private readonly List<NodeControl> m_controls = new List<NodeControl>();
		public ControlList(Base parent) : base(parent) { }
		public static ControlList CreateNode(Base parent) { return new ControlList(parent); }

		/// <summary>
		/// Transient flat depth-first index of the template controls (filled by the document).
		/// </summary>
		public List<NodeControl> Controls
		{
			get { return m_controls; }
		}
	}

	public class ShiftList : Base
	{
		public const string StaticTag = "ShiftList";
		public ShiftList(Base parent) : base(parent) { }
		public static ShiftList CreateNode(Base parent) { return new ShiftList(parent); }

		/// <summary>
		/// A shift whose fallback is neither itself nor another shift of the list falls back to
		/// the default shift (the one under the NotSavedNode), or to itself when there is none.
		/// </summary>
		public static void UpdateFallbacks(ShiftList list)
		{
			// Only direct Shift children are collected. The default shift sits under the
			// NotSavedNode child, so it never lands in this list.
			List<Shift> shifts = new List<Shift>();
			foreach (Base child in list)
			{
				Shift shift = child as Shift;
				if (shift != null)
					shifts.Add(shift);
			}
			Base notSaved = list.FindChild(NotSavedNode.StaticTag);
			// Only the first Shift under the NotSavedNode counts as the default.
			Shift defaultShift = notSaved == null ? null : notSaved.FindChild(Shift.StaticTag) as Shift;

			foreach (Shift shift in shifts)
			{
				// Example with shifts A and B: A's fallback B is kept. B's fallback to an unknown
				// C becomes the default shift's Guid, or B's own Guid when there is no default. A
				// fallback already naming the default is rewritten to the same value, because the
				// default is not in the list.
				if (shift.Fallback != shift.Guid && shifts.Exists(s => s.Guid == shift.Fallback) == false)
					shift.Fallback = defaultShift == null ? shift.Guid : defaultShift.Guid;
			}
		}
	}

	public class Shift : Base
	{
		public const string StaticTag = "Shift";
		private readonly List<NodeControl> m_controls = new List<NodeControl>();
		public Shift(Base parent) : base(parent) { }
		public static Shift CreateNode(Base parent) { return new Shift(parent); }

		public Guid Guid
		{
			get { return Get("Guid", Guid.Empty); }
			set { Set("Guid", value); }
		}

		public Guid Fallback
		{
			// An unset fallback reads as Guid.Empty, which UpdateFallbacks treats like any other
			// Guid not found in the list.
			get { return Get("Fallback", Guid.Empty); }
			set { Set("Fallback", value); }
		}

		/// <summary>
		/// Transient flat list of this shift's assignment controls, aligned by index with
		/// ControlList.Controls (filled by the document).
		/// </summary>
		public List<NodeControl> Controls
		{
			get { return m_controls; }
		}

		/// <summary>
		/// The control at that position in the shift's AssignmentList, or null.
		/// </summary>
		public NodeControl GetChildControl(int index)
		{
			// Only the first AssignmentList child is used, and only its direct children are
			// indexed. A child at that index that is not a NodeControl also gives null.
			Base assignments = FindChild(AssignmentList.StaticTag);
			return assignments == null ? null : assignments.GetChild(index) as NodeControl;
		}
	}

	public class ShiftCommand : Base
	{
		public ShiftCommand(Base parent) : base(parent) { }

		public Guid Command
		{
			get { return Get("Command", Guid.Empty); }
			set { Set("Command", value); }
		}
	}

	public class SelectionSet : Base
	{
		public const string StaticTag = "SelectionSet";
		public SelectionSet(Base parent) : base(parent) { }
		public static SelectionSet CreateNode(Base parent) { return new SelectionSet(parent); }
	}

	public class ButtonCombo : Base
	{
		public ButtonCombo(Base parent) : base(parent) { }
	}

	public class ButtonHid : Base
	{
		public ButtonHid(Base parent) : base(parent) { }

		public uint Value
		{
			get { return Get("Value", 0u); }
			set { Set("Value", value); }
		}
	}

	public class AssignmentList : Base
	{
		public const string StaticTag = "AssignmentList";
		public AssignmentList(Base parent) : base(parent) { }
		public static AssignmentList CreateNode(Base parent) { return new AssignmentList(parent); }
	}

	public class CommandList : Base
	{
		public const string StaticTag = "CommandList";
		public CommandList(Base parent) : base(parent) { }
		public static CommandList CreateNode(Base parent) { return new CommandList(parent); }
	}

	public class Command : Base
	{
		public Command(Base parent) : base(parent) { }
		public static Command CreateNode(Base parent) { return new Command(parent); }

		public Guid Guid
		{
			get { return Get("Guid", Guid.Empty); }
			set { Set("Guid", value); }
		}
	}

	public class BlastList : Base
	{
		public const string StaticTag = "BlastList";
		public BlastList(Base parent) : base(parent) { }
		public static BlastList CreateNode(Base parent) { return new BlastList(parent); }
	}

	public class Bands : Base
	{
		public const string StaticTag = "Bands";
		public Bands(Base parent) : base(parent) { }
		public static Bands CreateNode(Base parent) { return new Bands(parent); }
	}

	/// <summary>
	/// Value: hat direction 0..8, axis upper bound in percent, button 1.
	/// </summary>
	public class Band : Base
	{
		public Band(Base parent) : base(parent) { }
		public static Band CreateNode(Base parent) { return new Band(parent); }

		public uint Value
		{
			get { return Get("Value", 0u); }
			set { Set("Value", value); }
		}

		public Guid Command
		{
			get { return Get("Command", Guid.Empty); }
			set { Set("Command", value); }
		}

		/// <summary>
		/// Sets Command to the command node's Guid (null clears it).
		/// </summary>
		public Command CommandNode
		{
			// Only the Guid is copied, so later changes to the command node are not seen. Null
			// writes Guid.Empty, which reads back the same as an unset Command.
			set { Command = value == null ? Guid.Empty : value.Guid; }
		}
	}

	public class Directional : Base
	{
		public Directional(Base parent) : base(parent) { }

		public uint Sensitivity
		{
			get { return Get("Sensitivity", 0u); }
			set { Set("Sensitivity", value); }
		}

		public Guid Up
		{
			get { return Get("Up", Guid.Empty); }
			set { Set("Up", value); }
		}

		public Guid Down
		{
			get { return Get("Down", Guid.Empty); }
			set { Set("Down", value); }
		}
	}

	/// <summary>
	/// Mouse sensitivities run from 0 to 30; a new node starts in the middle.
	/// </summary>
	public class MouseX : Base
	{
		public const string StaticTag = "MouseX";
		public MouseX(Base parent) : base(parent) { }
		public static MouseX CreateNode(Base parent) { return new MouseX(parent); }

		public uint Sensitivity
		{
			// Defaults apply only on read. A new node holds no Sensitivity, Min or Max property
			// until one is set.
			get { return Get("Sensitivity", 15u); }
			set { Set("Sensitivity", value); }
		}

		public double Min
		{
			get { return Get("Min", 0.0); }
			set { Set("Min", value); }
		}

		public double Max
		{
			get { return Get("Max", 30.0); }
			set { Set("Max", value); }
		}
	}

	public class MouseY : Base
	{
		public const string StaticTag = "MouseY";
		public MouseY(Base parent) : base(parent) { }
		public static MouseY CreateNode(Base parent) { return new MouseY(parent); }

		public uint Sensitivity
		{
			// MouseY keeps only a sensitivity, while Mouse holds both axes on one node with the
			// same default of 15.
			get { return Get("Sensitivity", 15u); }
			set { Set("Sensitivity", value); }
		}
	}

	public class Mouse : Base
	{
		public Mouse(Base parent) : base(parent) { }

		public uint XSensitivity
		{
			get { return Get("XSensitivity", 15u); }
			set { Set("XSensitivity", value); }
		}

		public uint YSensitivity
		{
			get { return Get("YSensitivity", 15u); }
			set { Set("YSensitivity", value); }
		}
	}

	public static class PersistRole
	{
		public enum EnumRoleType
		{
			/// <summary>
			/// None is the enum's zero value and the RoleType of a control with no RoleType
			/// property. RestoreRole in ProfileOperations falls back to it.
			/// </summary>
			None,
			CommandList,
			Banded,
			ProgrammableAbsolute,
			/// <summary>
			/// RestoreRole in ProfileOperations never copies MouseX or MouseY from a template and
			/// uses None instead.
			/// </summary>
			MouseX,
			MouseY,
			Mouse,
			RawAnalog
		}
	}

	/// <summary>
	/// A control of the device (or of an assignment). Plain NodeControls group other controls.
	/// </summary>
	public class NodeControl : Base
	{
		public NodeControl(Base parent) : base(parent) { }

		public uint Hid
		{
			// Zero is both the default and a usable key: searching for hid 0 matches controls with
			// no Hid property.
			get { return Get("Hid", 0u); }
			set { Set("Hid", value); }
		}

		/// <summary>Transient: the ControlList control this assignment copies.</summary>
		public NodeControl Template { get; set; }

		/// <summary>Transient: flat position in ControlList.Controls.</summary>
		public int Index { get; set; }
	}

	public class ControlProgrammable : NodeControl
	{
		public ControlProgrammable(Base parent) : base(parent) { }

		public PersistRole.EnumRoleType RoleType
		{
			// The type converter stores the enum by its name, for example "Banded", and a read of
			// an absent value gives None.
			get { return Get("RoleType", PersistRole.EnumRoleType.None); }
			set { Set("RoleType", value); }
		}

		/// <summary>
		/// Depth-first search of list for a programmable control with that hid; null if none.
		/// </summary>
		public static ControlProgrammable FindProgrammableControl(uint hid, Base list)
		{
			foreach (Base child in list)
			{
				ControlProgrammable control = child as ControlProgrammable;
				// A node that does not match is searched into, so controls nested inside other
				// controls are found. The first match in depth-first document order wins. For
				// example, with hid 5 nested under a hid-3 control and also on a later sibling,
				// the nested one is returned.
				if (control == null || control.Hid != hid)
					control = FindProgrammableControl(hid, child);
				if (control != null)
					return control;
			}
			return null;
		}
	}

	public class ControlAxis : ControlProgrammable
	{
		public ControlAxis(Base parent) : base(parent) { }
	}

	public class ControlButton : ControlProgrammable
	{
		public ControlButton(Base parent) : base(parent) { }

		public bool Latchable
		{
			// Latchable and Latched both read false until set.
			get { return Get("Latchable", false); }
			set { Set("Latchable", value); }
		}

		public bool Latched
		{
			get { return Get("Latched", false); }
			set { Set("Latched", value); }
		}
	}

	/// <summary>
	/// Way: the number of hat positions (8 or 9 use all nine bands 0..8).
	/// </summary>
	public class ControlHat : ControlProgrammable
	{
		public ControlHat(Base parent) : base(parent) { }

		public uint Way
		{
			// Reads 0 while no Way property is set.
			get { return Get("Way", 0u); }
			set { Set("Way", value); }
		}
	}

	public class ControlMouseAxis : NodeControl
	{
		public ControlMouseAxis(Base parent) : base(parent) { }
	}
}
