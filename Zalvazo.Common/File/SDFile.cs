using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.File
{
	/// <summary>
	/// The profile file: the node tree as XML, one element per node named by its tag, the node's
	/// properties as attributes. Nodes whose Save is false are left out with their subtrees.
	/// </summary>
	public class SDFile
	{
		private static readonly Dictionary<string, Type> s_nodeTypes = new Type[]
		{
			typeof(Profile), typeof(ControllerList), typeof(Controller), typeof(Member), typeof(ControlList),
			typeof(ShiftList), typeof(Shift), typeof(ShiftCommand), typeof(SelectionSet), typeof(ButtonCombo),
			typeof(ButtonHid), typeof(AssignmentList), typeof(CommandList), typeof(Command), typeof(BlastList),
			typeof(Bands), typeof(Band), typeof(Directional), typeof(MouseX), typeof(MouseY), typeof(Mouse),
			typeof(NodeControl), typeof(ControlProgrammable), typeof(ControlAxis), typeof(ControlButton),
			typeof(ControlHat), typeof(ControlMouseAxis)
		}.ToDictionary(type => type.Name);

		public Base Root { get; set; }

		public bool Open(string path)
		{
			try
			{
				using (StreamReader reader = new StreamReader(path))
					return Open(reader);
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Root is replaced only when the whole text reads as a node tree.
		/// </summary>
		public bool Open(TextReader reader)
		{
			XmlDocument xml = new XmlDocument();
			try
			{
				xml.Load(reader);
			}
			catch (XmlException)
			{
				return false;
			}
			Base root = xml.DocumentElement == null ? null : Read(xml.DocumentElement, null);
			if (root == null)
				return false;
			Root = root;
			return true;
		}

		public bool Save(string path)
		{
			XmlDocument xml = new XmlDocument();
			xml.AppendChild(xml.CreateXmlDeclaration("1.0", "utf-8", null));
			Write(xml, xml, Root);
			try
			{
				xml.Save(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Elements with an unknown tag are skipped; null when the element itself is unknown.
		/// </summary>
		private static Base Read(XmlElement element, Base parent)
		{
			Type type;
			if (s_nodeTypes.TryGetValue(element.Name, out type) == false)
				return null;
			Base node = (Base)Activator.CreateInstance(type, new object[] { parent });
			foreach (XmlAttribute attribute in element.Attributes)
				node.Attributes[attribute.Name] = attribute.Value;
			foreach (XmlNode child in element.ChildNodes)
			{
				XmlElement childElement = child as XmlElement;
				if (childElement != null)
					Read(childElement, node);
			}
			return node;
		}

		private static void Write(XmlDocument xml, XmlNode parent, Base node)
		{
			if (node.Save == false)
				return;
			XmlElement element = xml.CreateElement(node.Tag);
			foreach (KeyValuePair<string, string> attribute in node.Attributes)
				element.SetAttribute(attribute.Key, attribute.Value);
			parent.AppendChild(element);
			for (int index = 0; index < node.NChildren; index++)
				Write(xml, element, node.GetChild(index));
		}
	}
}
