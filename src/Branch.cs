using System;

namespace Lanralin.Core
{
	/// <summary>
	/// Used to represent an office branch. Branches are fixed numbers and names, and they are read only.
	/// </summary>
	public class Branch
	{
		private int m_Code;
		private string m_Name;
		/// <summary>
		/// Used by SADataProvider during initialization.
		/// </summary>
		/// <param name="code">The office code number.</param>
		/// <param name="name">A string name for the office.</param>
		internal Branch(int code, string name)
		{
			m_Code = code;
			m_Name = name;
		}
		/// <summary>
		/// Office code number.
		/// </summary>
		public int Code
		{
			get
			{
				return m_Code;
			}
		}
		/// <summary>
		/// Office name.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>
		/// The standard equality operator.
		/// </summary>
		/// <param name="a">Operand A.</param>
		/// <param name="b">Operand B.</param>
		public static bool operator ==(Branch a, Branch b)
		{
			// Two null references compare equal here; the cast to object below keeps the null
			// checks off this overload, which would otherwise recurse.
			if (Object.ReferenceEquals(a, b))
				return true;
			if (((object)a == null) || ((object)b == null))
				return false;
			// Identity is the office code alone, so two Branch objects with different names but
			// the same code are equal.
			return a.Code == b.Code;
		}
		/// <summary>
		/// The standard not equal operator.
		/// </summary>
		/// <param name="a">Operand A.</param>
		/// <param name="b">Operand B.</param>
		public static bool operator !=(Branch a, Branch b)
		{
			return !(a == b);
		}
		/// <summary>
		/// A display string representing the Branch object.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
		/// <summary>
		/// The standard Equals object member.
		/// </summary>
		/// <param name="obj">Object to compare against.</param>
		public override bool Equals(object obj)
		{
			// A non-Branch argument becomes null through "as", so Equals returns false for it
			// instead of throwing.
			return this == obj as Branch;
		}
		/// <summary>
		/// The standard hash code object member.
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes on Code only, matching the equality rule, so equal branches always land in
			// the same bucket.
			return this.Code.GetHashCode();
		}
	}
}
