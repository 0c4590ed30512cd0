/*
 * Hands out distinct IDs for open forms. Add picks the lowest number not yet held under a name and
 * returns the name with that number appended. Remove drops the entry whose joined text matches.
 */
using System.Collections.Generic;

namespace Dorvinex
{
	public class FormList
	{
		private readonly List<FormID> _FormList = new List<FormID>();

		public FormList()
		{
		}

		public string Add(string name)
		{
			string formNameID = string.Empty;

			for (int i = 0; i <= int.MaxValue; i++)
			{
				// With "Main0" and "Main1" already taken, Add("Main") stops at 2 and returns
				// "Main2".
				if (_FormList.Find(f => f.ID == i && f.Name == name) == null)
				{
					_FormList.Add(new FormID(name, i));
					formNameID = name + i;
					break;
				}
			}

			return formNameID;
		}

		public bool Remove(string formNameID)
		{
			int i = _FormList.FindIndex(f => (f.Name + f.ID) == formNameID);

			if (i != -1)
			{
				_FormList.RemoveAt(i);
				return true;
			}
			return false;
		}
	}

	public class FormID
	{
		public string Name;
		public int ID;

		public FormID(string name, int id)
		{
			Name = name;
			ID = id;
		}
	}
}
