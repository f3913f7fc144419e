/*
 * Groups BeginEdit, reading and writing EditInfo values, and EndEdit for an editable object
 * identified by Name.
 */
using System.Collections;
using System.Collections.Generic;


namespace Circuit
{
public interface IEditable
{
	string Name { get; }

	void BeginEdit(string name);

	IEnumerable<EditInfo> EditValues { get; }
	void SetEditValue(EditInfo val);
	EditInfo GetEditValue (object element, int index);
	void EndEdit ();
}
}
