namespace ERService.Gui.Internal
{
  partial class CtlFilter
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlFilter));
      this.chkFilter = new System.Windows.Forms.CheckBox();
      this.btnAdd = new System.Windows.Forms.Button();
      this.btnRemove = new System.Windows.Forms.Button();
      this.btnAddrBook = new ERService.Gui.Internal.AddressBookButton();
      this.SuspendLayout();
      // 
      // chkFilter
      // 
      resources.ApplyResources(this.chkFilter, "chkFilter");
      this.chkFilter.Name = "chkFilter";
      this.chkFilter.UseVisualStyleBackColor = true;
      this.chkFilter.CheckedChanged += new System.EventHandler(this.chkFilter_CheckedChanged);
      // 
      // btnAdd
      // 
      resources.ApplyResources(this.btnAdd, "btnAdd");
      this.btnAdd.Name = "btnAdd";
      this.btnAdd.UseVisualStyleBackColor = true;
      // 
      // btnRemove
      // 
      resources.ApplyResources(this.btnRemove, "btnRemove");
      this.btnRemove.Name = "btnRemove";
      this.btnRemove.UseVisualStyleBackColor = true;
      // 
      // btnAddrBook
      // 
      this.btnAddrBook.Available = false;
      this.btnAddrBook.EnabledIfAvailable = true;
      resources.ApplyResources(this.btnAddrBook, "btnAddrBook");
      this.btnAddrBook.Name = "btnAddrBook";
      this.btnAddrBook.UseVisualStyleBackColor = true;
      // 
      // CtlFilter
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnRemove);
      this.Controls.Add(this.btnAdd);
      this.Controls.Add(this.chkFilter);
      this.Controls.Add(this.btnAddrBook);
      this.Name = "CtlFilter";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    protected System.Windows.Forms.CheckBox chkFilter;
    protected System.Windows.Forms.Button btnAdd;
    protected System.Windows.Forms.Button btnRemove;
    protected AddressBookButton btnAddrBook;
  }
}
