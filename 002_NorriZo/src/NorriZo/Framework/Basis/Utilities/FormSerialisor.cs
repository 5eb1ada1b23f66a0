/*
 * Saves the state of a Windows Forms control tree to an XML file and restores it later. Serialise
 * writes one Control element, with Type and Name attributes, for each named child that is not a
 * Label. Each element holds type-specific state (text, selection, checks, list or grid content), a
 * Visibility value, and then the nested children. Deserialise walks that XML, finds each control
 * by name under the matching parent and, when the runtime type name matches exactly, writes the
 * state back and recurses. Element and attribute names must match on both sides.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using NorriZo.Framework.Basis.Extensions;


namespace NorriZo.Framework.Basis.Utilities
{
    public static class FormSerialisor
    {
        /// <summary>
        /// Only the children of c get elements, all wrapped in the EasySerialisor root. Restoring
        /// therefore needs a top control whose descendants carry the same names.
        /// </summary>
        public static void Serialise(Control c, string XmlFileName)
        {
            XmlTextWriter XMLTW = new XmlTextWriter(XmlFileName, Encoding.Default)
                                      {
                                          Formatting = Formatting.Indented
                                      };

            XMLTW.WriteStartDocument();
            XMLTW.WriteStartElement("EasySerialisor");
            Serialise(XMLTW, c);
            XMLTW.WriteEndElement();
            XMLTW.WriteEndDocument();

            XMLTW.Flush();
            XMLTW.Close();
        }

        private static void Serialise(XmlTextWriter w, Control c)
        {
            foreach (Control child in c.Controls)
            {
                // Labels and unnamed controls are skipped together with all their children,
                // because recursion happens only inside this branch. An unnamed control could not
                // be found again, since restore looks controls up by Name.
                if (!(child is Label) && !string.IsNullOrEmpty(child.Name))
                {
                    w.WriteStartElement("Control");

                    w.WriteAttributeString("Type", child.GetType().ToString());
                    w.WriteAttributeString("Name", child.Name);

                    // These checks use "is", so subclasses write the same content. Restore,
                    // however, switches on exact type names, so for a subclass only Visibility and
                    // its children are applied.
                    if (child is TextBox)
                    {
                        w.WriteElementString("Content", ((TextBox)child).Text);
                    }
                    else if (child is ComboBox)
                    {
                        w.WriteElementString("Content", ((ComboBox)child).Text);
                        w.WriteElementString("SelectedIndex", ((ComboBox)child).SelectedIndex.ToString());
                    }
                    else if (child is ListView)
                    {
                        // Each item writes its check state, its text and every subitem with its
                        // position. SubItems includes position 0, which holds the item text.
                        foreach (ListViewItem item in ((ListView)child).Items)
                        {
                            w.WriteStartElement("Item");

                            w.WriteAttributeString("Check", item.Checked.ToString());
                            w.WriteAttributeString("Content", item.Text);

                            w.WriteAttributeString("SubItemCount", item.SubItems.Count.ToString());
                            for (int i = 0; i < item.SubItems.Count; i++)
                            {
                                w.WriteStartElement("SubItem");
                                w.WriteElementString("Index", i.ToString());
                                w.WriteElementString("Content", item.SubItems[i].Text);
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();
                        }
                    }
                    else if (child is DataGridView)
                    {
                        DataGridView gr = (DataGridView)child;

                        w.WriteStartElement("DataGrid");
                        // The attribute names are swapped against their values: "cols" holds the
                        // row count and "rows" the column count. Restore reads "cols" as the
                        // number of rows to add, so both sides must change together. The row for
                        // new entries is not counted, as the grid adds it again itself.
                        w.WriteAttributeString("cols", gr.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow).ToString());
                        w.WriteAttributeString("rows", gr.ColumnCount.ToString());

                        foreach (DataGridViewColumn col in gr.Columns)
                        {
                            w.WriteStartElement("Column"); 
                            
                            w.WriteAttributeString("Name", col.Name);
                            w.WriteAttributeString("DisplayIndex", col.DisplayIndex.ToString());
                            w.WriteAttributeString("HeaderText", col.HeaderText);
                            
                            w.WriteEndElement();
                        }

                        // Every row gets a Row element, including the grid's new-entry row. A cell
                        // whose Value is null writes no Field. Values are stored as ToString text,
                        // so restored cells hold strings.
                        foreach (DataGridViewRow row in gr.Rows)
                        {
                            w.WriteStartElement("Row"); 
                            foreach (DataGridViewColumn col in gr.Columns)
                            {
                                if (row.Cells[col.Name].Value == null)
                                {
                                    continue;
                                }

                                w.WriteStartElement("Field");
                                w.WriteAttributeString("Value", row.Cells[col.Name].Value.ToString());
                                w.WriteAttributeString("ColName", col.Name);
                                w.WriteAttributeString("Index", row.Index.ToString());
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    else if (child is ListBox)
                    {
                        ListBox lb = (ListBox)child;
                        // Writes -1 when nothing is selected, otherwise one SelectedIndex element
                        // per selected index; selections 1 and 3 give two elements.
                        if(lb.SelectedIndex == -1)
                        {
                            w.WriteElementString("SelectedIndex", "-1");
                        }
                        else
                        {
                            for (int i = 0; i < lb.SelectedIndices.Count; i++)
                            {
                                w.WriteElementString("SelectedIndex", lb.SelectedIndices[i].ToString());
                            }
                        }
                    }
                    else if (child is CheckBox)
                    {
                        w.WriteElementString("Check", ((CheckBox)child).Checked.ToString());
                    }
                    else if (child is TabControl)
                    {
                        w.WriteElementString("SelectedIndex", ((TabControl)child).SelectedIndex.ToString());
                    }

                    //Serialize the property using reflection.
                    w.WriteElementString("Visibility",
                                         typeof(Control).GetMethod("GetState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(child, new object[] { 2 }).ToString());

                    // A SplitContainer's children are written directly under its own element,
                    // without Panel1 and Panel2 elements. This is why getChild also accepts a
                    // grandparent match.
                    if (child.HasChildren)
                    {
                        if (child is SplitContainer)
                        {
                            Serialise(w, ((SplitContainer)child).Panel1);
                            Serialise(w, ((SplitContainer)child).Panel2);
                        }
                        else
                        {
                            Serialise(w, child);
                        }
                    }

                    w.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Nothing happens when the file does not exist.
        /// </summary>
        public static void Deserialise(Control c, string XmlFileName)
        {
            if(System.IO.File.Exists(XmlFileName))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources that the file refers to, such as a DTD, are
                // not loaded.
                doc.XmlResolver = null;
                doc.Load(XmlFileName);

                // Index 1 is the EasySerialisor root, because index 0 is the XML declaration
                // written by WriteStartDocument.
                XmlNode node = doc.ChildNodes[1];
                foreach (XmlNode n in node.ChildNodes)
                {
                    Deserialise(c, n);
                }
            }
        }

        /// <summary>
        /// Expects a Control element, since its Name and Type attributes are read without checks.
        /// </summary>
        private static void Deserialise(Control c, XmlNode n)
        {
            string name = n.Attributes["Name"].Value;
            string type = n.Attributes["Type"].Value;

            // Find with true searches every depth, so same-named controls elsewhere in the tree
            // can match; getChild narrows them to the one under c.
            Control[] ctrls = c.Controls.Find(name, true);
            if(ctrls.Length == 0)
            {
                return;
            }

            Control ctrl = getChild(ctrls, c);

            if(ctrl == null)
            {
                return;
            }

            // A node whose type name differs gets nothing applied: no state, no Visibility and no
            // children.
            if (ctrl.GetType().ToString() == type)
            {
                switch (type)
                {
                    case "System.Windows.Forms.TextBox":
                        ((TextBox)ctrl).Text = n["Content"].InnerText;
                        break;
                    case "System.Windows.Forms.ComboBox":
                        ((ComboBox)ctrl).Text = n["Content"].InnerText;

						// The saved index is used only when it lies within Items and the item
						// there reads the same as the saved Content. Index 2 with Content "Blue"
						// applies only if Items[2] reads "Blue"; otherwise only the Text set above
						// stays.
						if (((ComboBox)ctrl).Items.Count > 0 && ((ComboBox)ctrl).Items.Count > n["SelectedIndex"].InnerText.ToInt32(0) && n["SelectedIndex"].InnerText.ToInt32(0) >= 0 && ((ComboBox)ctrl).Items[Convert.ToInt32(n["SelectedIndex"].InnerText)].ToString() == n["Content"].InnerText)
						{
							((ComboBox)ctrl).SelectedIndex = Convert.ToInt32(n["SelectedIndex"].InnerText);
						}
						
                        break;
                    case "System.Windows.Forms.ListBox":
                        ListBox lb = (ListBox)ctrl;
                        XmlNodeList selectedIndeces = n.SelectNodes("SelectedIndex");
                        // Setting SelectedIndex repeatedly adds to the selection only in
                        // multi-select mode; in single-select mode the last saved index wins. An
                        // index beyond the current items is skipped.
                        for (int i = 0; i < selectedIndeces.Count; i++)
                        {
                            // A saved -1 is less than any item count, including 0, so it sets
                            // SelectedIndex to -1 and clears the selection.
                            if (Convert.ToInt32(selectedIndeces[i].InnerText) < lb.Items.Count)
                                lb.SelectedIndex = Convert.ToInt32(selectedIndeces[i].InnerText);
                        }
                        break;
                    case "System.Windows.Forms.CheckBox":
                        ((CheckBox)ctrl).Checked = Convert.ToBoolean(n["Check"].InnerText);
                        break;
                    case "System.Windows.Forms.ListView":
                        ListView lv = (ListView)ctrl;
                        foreach (XmlNode subNode in n.ChildNodes)
                        {
                            if(subNode.Name != "Item")
                            {
                                continue;
                            }

                            // A new ListViewItem already has one subitem for its text, so padding
                            // starts from that count; a SubItemCount of 3 adds two more.
                            ListViewItem lvi = new ListViewItem();
                            lvi.Text = subNode.Attributes["Content"].Value;
                            lvi.Checked = subNode.Attributes["Check"].Value == true.ToString();

                            int subItemCount = subNode.Attributes["SubItemCount"].Value.ToInt32(0);

                            for (int i = lvi.SubItems.Count; i < subItemCount; i++)
                            {
                                lvi.SubItems.Add(new ListViewItem.ListViewSubItem());
                            }

                            foreach (XmlNode xmlNode in subNode.ChildNodes)
                            {
                                if (xmlNode.Name != "SubItem")
                                {
                                    continue;
                                }
                                // Subitem 0 is the item text, so index 0 sets Text again from the
                                // saved value.
                                lvi.SubItems[(xmlNode["Index"].InnerText).ToInt32(0)].Text = xmlNode["Content"].InnerText;
                            }

                            // An existing item with the same text, the same subitem count and
                            // equal text in every subitem is not added again; only its check state
                            // is updated. Any difference adds the saved item as a new one.
                            bool addItem = true;
                            for (int i = 0; i < lv.Items.Count; i++)
                            {
                                if (lv.Items[i].Text == lvi.Text && lv.Items[i].SubItems.Count == lvi.SubItems.Count)
                                {
                                    for (int j = 0; j < lv.Items[i].SubItems.Count && j < lvi.SubItems.Count; j++)
                                    {
                                        if (lv.Items[i].SubItems[j].Text != lvi.SubItems[j].Text)
                                        {
                                            break;
                                        }

                                        // Reaching the last index without a mismatch means every
                                        // subitem was equal.
                                        if (j == lvi.SubItems.Count - 1)
                                        {
                                            lv.Items[i].Checked = lvi.Checked;
                                            addItem = false;
                                        }
                                    }

                                    if (!addItem)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (addItem)
                            {
                                lv.Items.Add(lvi);
                            }
                        }
                        break;
                    case "System.Windows.Forms.DataGridView":
                        DataGridView dgv = (DataGridView)ctrl;
                        // The grid is unbound first, because rows cannot be added or cleared
                        // directly while a DataSource is set.
                        dgv.DataSource = null;
                        dgv.Rows.Clear();
 
                        foreach (XmlNode xmlNode in n.ChildNodes)
                        {
                            // The cols attribute holds the saved row count (see the note in
                            // Serialise); a count of zero or less skips the grid.
                            if (xmlNode.Name != "DataGrid" || xmlNode.Attributes["cols"].InnerText.ToInt32(0) <= 0)
                            {
                                continue;
                            }

							// Adds that many empty rows in one call, then fills cells by the saved
							// row Index and ColName. Columns are not created here, so the grid
							// must already have columns with the saved names.
							dgv.Rows.Add(xmlNode.Attributes["cols"].InnerText.ToInt32(0));
                            foreach (XmlNode rowNode in xmlNode.ChildNodes)
                            {
                                if (rowNode.Name != "Row")
                                {
                                    continue;
                                }
                             
                                foreach (XmlNode cellNode in rowNode.ChildNodes)
                                {
                                    if (cellNode.Name != "Field")
                                    {
                                        continue;
                                    }

                                    dgv.Rows[(cellNode.Attributes["Index"].InnerText).ToInt32(0)].Cells[cellNode.Attributes["ColName"].InnerText].Value = cellNode.Attributes["Value"].InnerText;
                                }
                            }
                        }
                        break;
                    case "System.Windows.Forms.TabControl":
                        TabControl controls = (TabControl)ctrl;
                        controls.SelectedIndex = (n["SelectedIndex"].InnerText).ToInt32(0);
                        break;
                }

                // Visibility was written as the text of a bool result and is read back with
                // Convert.ToBoolean.
                ctrl.Visible = Convert.ToBoolean(n["Visibility"].InnerText);

                //recursion: No need to go further if we don't have any more children
                if (n.HasChildNodes && ctrl.HasChildren)
                {
                    // Only Control child elements are followed. They are looked up under ctrl,
                    // which for a SplitContainer reaches into its panels.
                    XmlNodeList Nl = n.SelectNodes("Control");
                    foreach (XmlNode t in Nl)
                    {
                        Deserialise(ctrl, t);
                    }
                }
            }
        }


        /// <summary>
        /// Picks the first found control whose parent has the same Name as parent. When parent is a
        /// SplitContainer, a matching grandparent also counts, because Serialise left out the
        /// panels. Matching is by Name, not by reference, and null comes back when nothing fits.
        /// </summary>
        private static Control getChild(Control[] c, Control parent)
        {
            Control node = null;
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i].Parent.Name == parent.Name || parent is SplitContainer && c[i].Parent.Parent.Name == parent.Name)
                {
                    node = c[i];
                    break;
                }
            }
            return node;
        }
    }
}
