using System;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.DeviceSeeds
{
	/// <summary>
	/// One product: the Controller (Guid = balias, Group, Members, ControlList) of a seed file,
	/// and the commands the seed file brings along.
	/// </summary>
	public class Seed
	{
		private readonly Base m_root;
		private readonly Controller m_controller;

		internal Seed(Base root, Controller controller)
		{
			m_root = root;
			m_controller = controller;
		}

		public Guid Guid
		{
			get { return m_controller.Guid; }
		}

		public Controller Controller
		{
			get { return m_controller; }
		}

		internal CommandList Commands
		{
			get { return m_root.FindChild(CommandList.StaticTag) as CommandList; }
		}

		/// <summary>
		/// The profile's Controller for this seed. The first time it is a copy of the seed's,
		/// not saved until the profile is saved with this seed current.
		/// </summary>
		public Controller AddTo(Profile profile)
		{
			ControllerList list = profile.FindChild(ControllerList.StaticTag) as ControllerList;
			if (list == null)
			{
				list = ControllerList.CreateNode(profile);
				list.Save = false;
			}

			foreach (Base node in list)
			{
				Controller controller = node as Controller;
				if (controller != null && controller.Guid == Guid)
					return controller;
			}
			return (Controller)m_controller.CloneNoSave(list);
		}
	}
}
