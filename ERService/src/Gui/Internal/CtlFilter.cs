/*
 * Provides one filter section: a checkbox with add, remove and address-book buttons, hosted in a
 * FormFilters form. Changes from the checkbox and from ValuesEnabled both go through
 * SetModifiedFlag, which marks this control and its parent form modified. FilterMode picks the
 * question ConfirmRemove asks before a removal.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ERService;

namespace ERService.Gui.Internal
{
  public partial class CtlFilter : UserControl
  {
    public              enum Mode           {Accounts, Senders, SubjectFilter };
    private Mode        mode                = Mode.Accounts;
    private bool        modified            = false;
    public  FendeLio.ERLangControl    ctlLang;

    public CtlFilter(): this(Mode.Accounts)
    {
    }

    public CtlFilter(Mode mode)
    {
      InitializeComponent();
      this.mode = mode;
    }

    public string CheckboxText      {get {return chkFilter.Text;} set{chkFilter.Text=value;}}

    public bool Checked {
      get {return chkFilter.Checked;}
      set {chkFilter.Checked = value;}
    }

    /// <summary>
    /// This base version always enables removal; subclasses may override it to decide from their
    /// own contents.
    /// </summary>
    public virtual void RefreshRemoveButton()
    {
      btnRemove.Enabled   = true;
    }

    [DefaultValue(true)]
    public virtual bool ValuesEnabled 
    {
      get {return chkFilter.Enabled;} 
      set {
        // Setting Checked to a different value also raises CheckedChanged, so the flag can be set
        // by that handler too.
        Checked         = value;
        if (!value) 
          btnRemove.Enabled   = false;
        else
          RefreshRemoveButton();
        SetModifiedFlag();
      }
    }

    [DefaultValue(Mode.Accounts)]
    public                  Mode    FilterMode {get{return mode;} set{mode=value;}}

    protected               bool    ConfirmRemove() 
    {
      string  strQuestion;
      switch (FilterMode)
      {
        case Mode.Accounts      : strQuestion = "Question_Remove_Accounts"; break;
        case Mode.Senders       : strQuestion = "Question_Remove_Senders"; break;
        case Mode.SubjectFilter : strQuestion = "Question_Remove_Phases"; break;
        // An unknown mode logs an assertion and returns false, so the removal counts as declined.
        default:  FendeLio.Globals.logAssert(false,"CtlFilter","92"); return false;
      }
      string      strQuestion2;
      if (this.ctlLang != null)
        strQuestion2  = ctlLang[strQuestion];
      else {
        // Without a language control the raw key is shown as the question text.
        strQuestion2  = strQuestion;
        FendeLio.Globals.logAssert(false,"CtlFilter","98");
      }
      // Returns true only on Yes; ParentForm supplies the caption, so the control must sit on a
      // form.
      return (MessageBox.Show(
                      this.ParentForm,
                      strQuestion2,
                      this.ParentForm.Text,
                      MessageBoxButtons.YesNo,
                      MessageBoxIcon.Question,
                      MessageBoxDefaultButton.Button1)
                      == DialogResult.Yes) ;
    }

    public bool Modified {get{return modified;} set {modified=value;}}

    protected void SetModifiedFlag()
    {
      FormFilters     parent          = this.ParentForm as FormFilters;
      // Changes made before the form finishes initializing, or outside FormFilters, leave both
      // flags unchanged.
      if (parent!=null && parent.InitCompleted) {
        modified                      = true;
        parent.Modified               = true;
      }
    }

    protected virtual void chkFilter_CheckedChanged(object sender, EventArgs e)
    {
      SetModifiedFlag();
    }
  }
}
