/*
 * A monospaced multiline text box docked at the bottom that submits on a plain Enter and keeps up
 * to 100 past entries. Submitting clears the box and raises Ввод with the text split into lines.
 * Up and Down step through the history, and stepping Down past the newest entry clears the box.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using System.Windows.Forms;

class ЭлементВвода : TextBox
{
    List<string> история = new List<string>();
    int позицияВИстории = 0;
    
    public event ДелегатСобытияВвод Ввод;
    
    public ЭлементВвода()
    {
        Font = new Font(FontFamily.GenericMonospace, 14, FontStyle.Bold);
        
        Height = Font.Height * 2;
        
        BackColor = Color.White;
        ForeColor = Color.Black;
        BorderStyle = BorderStyle.None;
        
        Dock = DockStyle.Bottom;
        
        ScrollBars = ScrollBars.Vertical;
        Multiline = true;
        WordWrap = false;
    }
    
    protected virtual void ОбработатьВвод(params string[] строки)
    {
        if (Ввод != null)
            Ввод(строки);
    }
    
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
        // Enter with a modifier held is not marked handled, leaving the key to the text box
        // itself.
        if (e.KeyChar == 13 && ModifierKeys == Keys.None)
        {
            e.Handled = true;
            
            // Empty text and an exact repeat of the newest entry are not stored; the oldest
            // entries drop off past 100.
            if (Text.Length > 0 && (история.Count == 0 || история[история.Count - 1] != Text))
            {
                история.Add(Text);
                while (история.Count > 100)
                {
                    история.RemoveAt(0);
                }
            }
            // Resetting to Count makes the next Up recall the newest entry.
            позицияВИстории = история.Count;
            
            // Normalizing CRLF first keeps a stray '\r' off each line after splitting on '\n'.
            string строки = Text.Replace("\r\n", "\n");
            
            Text = "";
            ОбработатьВвод(строки.Split('\n'));
        }
    }
    
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyData == Keys.Up)
        {
            e.Handled = true;
            
            if (позицияВИстории == 0)
                return;
            
            позицияВИстории--;
            Text = история[позицияВИстории];
            SelectionStart = Text.Length;
            SelectionLength = 0;
            ScrollToCaret();
        }
        else if (e.KeyData == Keys.Down)
        {
            e.Handled = true;
            
            позицияВИстории++;
            if (позицияВИстории >= история.Count)
            {
                Text = "";
                позицияВИстории = история.Count;
            }
            else
            {
                Text = история[позицияВИстории];
                SelectionStart = Text.Length;
                SelectionLength = 0;
                ScrollToCaret();
            }
        }
    }
}
