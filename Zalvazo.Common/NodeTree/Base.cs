using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalvazo.Common.NodeTree
{
	/// <summary>
	/// A node of the profile tree: children in document order, properties kept as named text
	/// values (the attributes SDFile reads and writes) and a save flag. The tag of a node is
	/// the name of its type.
	/// </summary>
	public class Base : IEnumerable<Base>
	{
		private Base m_parent;
		private readonly List<Base> m_children = new List<Base>();
		private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();
		private bool m_save = true;

		public Base(Base parent)
		{
			Parent = parent;
		}

		internal string Tag
		{
			get { return GetType().Name; }
		}

		internal IDictionary<string, string> Attributes
		{
			get { return m_attributes; }
		}

		/// <summary>
		/// Setting detaches the node from its old parent and appends it as the last child of the
		/// new one; null leaves it detached.
		/// </summary>
		public Base Parent
		{
			get { return m_parent; }
			set
			{
				if (m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if (m_parent != null)
					m_parent.m_children.Add(this);
			}
		}

		public virtual bool Save
		{
			get { return m_save; }
			set { m_save = value; }
		}

		public string Name
		{
			get { return Get<string>("Name", null); }
			set { Set("Name", value); }
		}

		public int NChildren
		{
			get { return m_children.Count; }
		}

		public bool HasChildren
		{
			get { return m_children.Count > 0; }
		}

		/// <summary>
		/// Null when index is out of range.
		/// </summary>
		public Base GetChild(int index)
		{
			return index >= 0 && index < m_children.Count ? m_children[index] : null;
		}

		public Base FindChild(string tag)
		{
			return m_children.Find(c => c.Tag == tag);
		}

		/// <summary>
		/// Depth-first search of the descendants.
		/// </summary>
		public Base FindChildRecursive(string tag)
		{
			foreach (Base child in m_children)
			{
				Base found = child.Tag == tag ? child : child.FindChildRecursive(tag);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Moves this node into the sibling's parent, just before the sibling.
		/// </summary>
		public void InsertBefore(Base sibling)
		{
			Parent = null;
			m_parent = sibling.m_parent;
			m_parent.m_children.Insert(m_parent.m_children.IndexOf(sibling), this);
		}

		public void ForEach(Action<Base> action)
		{
			m_children.ForEach(action);
		}

		public Base CloneNoSave(Base newParent)
		{
			return Clone(newParent, false);
		}

		public Base CloneEnsureSave(Base newParent)
		{
			return Clone(newParent, true);
		}

		/// <summary>
		/// Sets the save flag on this node and its ancestors, so the path to the root is written.
		/// No node is ever told to keep its flag, so this always returns true.
		/// </summary>
		public bool UpSaveFlag(bool save)
		{
			for (Base node = this; node != null; node = node.m_parent)
				node.Save = save;
			return true;
		}

		/// <summary>
		/// The direct children in document order.
		/// </summary>
		public IEnumerator<Base> GetEnumerator()
		{
			return m_children.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected T Get<T>(string name, T fallback)
		{
			string text;
			if (m_attributes.TryGetValue(name, out text) == false)
				return fallback;
			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
		}

		/// <summary>
		/// Null removes the property.
		/// </summary>
		protected void Set<T>(string name, T value)
		{
			if (value == null)
				m_attributes.Remove(name);
			else
				m_attributes[name] = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
		}

		private Base Clone(Base newParent, bool save)
		{
			Base copy = (Base)Activator.CreateInstance(GetType(), new object[] { newParent });
			foreach (KeyValuePair<string, string> attribute in m_attributes)
				copy.m_attributes[attribute.Key] = attribute.Value;
			copy.Save = save;
			foreach (Base child in m_children)
				child.Clone(copy, save);
			return copy;
		}
	}

	/// <summary>
	/// A holder whose subtree exists for editing only and is never written to file.
	/// </summary>
	public class NotSavedNode : Base
	{
		public const string StaticTag = "NotSavedNode";

		public NotSavedNode(Base parent) : base(parent)
		{
		}

		public override bool Save
		{
			get { return false; }
			set { }
		}
	}
}
