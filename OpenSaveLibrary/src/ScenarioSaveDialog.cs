/*
 * Configures a scenario save dialog and shows it through WIN32.showSaveFileDialog, passing its
 * texts, filter and start values together with five callbacks into this object. The callbacks
 * record the chosen file name, the edited comment and the save-menus check, and raise
 * SaveMenuButtonClick and OKClicked. UnzipCommentProc returns the stored comment for a given path.
 * After ShowDialog returns OK, FileName, Comment and SaveMenuChecked hold the results, and
 * OpenFile opens the chosen path. Comments are kept with tabs in place of line breaks, and the two
 * comment callbacks convert between that form and CRLF text.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

using CryptoAdapterNS;
using Simbox.Client;


namespace OpenSaveLibrary
{
   public class ScenarioSaveDialog
   {
       /// <summary>
       /// The bool result of an OKClicked handler is passed back through OnOKClicked.
       /// </summary>
       public delegate bool OKDelegate(string path);
       public delegate void SaveMenusDelegate(EventArgs args);
       private string COMMENT_FILE_NAME = "Comment.txt";
       private System.Windows.Forms.SaveFileDialog sfd;
       private IntPtr hwndOwner;

      private WIN32.OpenResultCallBack filenameCB;
      private WIN32.OpenResultCallBack commentCB;
      private WIN32.OpenResultCallBack savemenuCB;
      private WIN32.OpenCallBack SSDCommentCallBack;
      WIN32.TrueFalseCallBack OKClickedCB;

      private string fileName;
      private bool saveMenuChecked;

      private string initialDir = "\0";
      private string initialFile = "";
      private string readOnlyWarningText = "File is read only. Please specify another file name to save to.";
      private string commentText = "Comment:";
      private string saveCheckBoxText = "Save menus";
      private string editMenuButtonText = "Edit Menus...";
      private string defaultExt= "\0";
      private string filter = "";
      private string filter_ret = "";
      private string comment = "";
      /// <summary>
      /// Decodes the bytes of Comment.txt; ASCII unless replaced through the Encoding property.
      /// </summary>
      private System.Text.Encoding encoding = new System.Text.ASCIIEncoding();
      private bool checkBoxStartValue = true;

       public string InitialDirectory 
       {
           get
           {
               return initialDir;
           }

           set
           {
               initialDir = value;
           }
       }

       public string InitialFile
       {
           get
           {
               return initialFile;
           }
           set
           {
               initialFile=value;
           }
       }
       public string ReadOnlyWarningText
       {
           get
           {
               return readOnlyWarningText;
           }
           set
           {
               readOnlyWarningText = value;
           }
       }
      public string CommentText
      {
         get
         {
            return commentText;
         }
         set
         {
            commentText=value;
         }
      }
      public string SaveCheckBoxText
      {
         get
         {
            return saveCheckBoxText;
         }
         set
         {
            saveCheckBoxText=value;
         }
      }
      public string EditMenuButtonText
      {
         get
         {
            return editMenuButtonText;
         }
         set
         {
            editMenuButtonText=value;
         }
      }
      public string DefaultExtension
      {
         get
         {
            return defaultExt;
         }
         set
         {
            defaultExt=value;
         }
      }


       public string FileName
       {
           get
           {
               return fileName;
           }
           set
           {
               fileName = value;
           }
       }
      public string Filter
      {
         get
         {
            return filter_ret;
         }
         set
         {
             // Example: "Scenario|*.sce" is passed on NUL-separated with an extra trailing NUL,
             // the filter layout Win32 file dialogs use, while the getter keeps returning the
             // original text.
             filter = value;
             filter_ret = value;

             char[] c = filter.ToCharArray();
             for (int i = 0; i < filter.Length; i++)
             {
                 if (c[i] == '|')
                 {
                     c[i] = (char)0;
                 }

             }
             filter = new string(c);
             filter += "\0";
         }
      }

      public string Comment
      {
         get
         {
            return comment;
         }
         set
         {
            comment = value;
         }
      }

      public event SaveMenusDelegate SaveMenuButtonClick;
      public event OKDelegate OKClicked;
      public Encoding Encoding
      {
          get
          {
              return encoding;
          }
          set
          {
              encoding = value;
          }
      }

    
      /// <summary>
      /// Reset to false at the start of each ShowDialog and set only by a "check" notification, so
      /// within one dialog it can only go from false to true.
      /// </summary>
      public bool SaveMenuChecked
      {
         get
         {
            return saveMenuChecked;
         }
      }

      /// <summary>
      /// Write-only; handed to the native dialog as the initial check state on every ShowDialog.
      /// </summary>
      public bool CheckBoxStartValue
      { 
            set 
            {
                checkBoxStartValue = value;
            }
      }


      //constructor
      public ScenarioSaveDialog(IntPtr HWND_OWNER)
      {
         // Each callback delegate is created once and kept in a field, so every ShowDialog passes
         // the same instances, which live as long as this object.
         this.hwndOwner = HWND_OWNER;
         sfd = new System.Windows.Forms.SaveFileDialog();
         filenameCB = new WIN32.OpenResultCallBack(GetFileNameProc);
         commentCB  = new WIN32.OpenResultCallBack(GetCommentProc);
         savemenuCB = new WIN32.OpenResultCallBack(SaveMenuButtonClickProc);
         SSDCommentCallBack  = new WIN32.OpenCallBack(UnzipCommentProc);
         OKClickedCB = new WIN32.TrueFalseCallBack(OnOKClicked);
      }



      /// <summary>
      /// Shows a <code>SaveScenarioDialog</code> box with the specified owner 
      /// 
      /// </summary>
      /// <returns><code>DialogResult.OK </code> if the user specifies
      ///  a filename that does not exist or if the user chooses to overwrite an 
      /// existing file.
      /// <code>DialogResult.Cancel</code> if the user clicks Cancel.</returns>
      public System.Windows.Forms.DialogResult ShowDialog()
      {
         saveMenuChecked=false;
         // Any nonzero return counts as OK; the results arrive through the callbacks, not through
         // the return value.
         int returnval = WIN32.showSaveFileDialog((int)this.hwndOwner,
             this.readOnlyWarningText,this.Comment,this.commentText,
             this.saveCheckBoxText,this.editMenuButtonText,
             this.InitialDirectory, this.InitialFile,
             this.filter,this.DefaultExtension,
             SSDCommentCallBack, commentCB, filenameCB, savemenuCB, OKClickedCB,checkBoxStartValue);
         
         if (returnval==0) return System.Windows.Forms.DialogResult.Cancel;
         
         return System.Windows.Forms.DialogResult.OK;
      }

      public Stream OpenFile()
      {
         sfd.FileName = this.FileName;
         // sfd serves only to open FileName; SaveFileDialog.OpenFile creates the file or truncates
         // an existing one, so FileName must be set first, normally by GetFileNameProc.
         return sfd.OpenFile();
      }


      


       string UnzipCommentProc(string s)
       {
           string comment="";
           try
           {
               // Store-backed scenarios load their comment directly; all other paths are read as
               // zip archives.
               if (SimboxManager.IsSimStoreScenario(s))
               {
                   SimboxManager.LoadCommentDirect(s, out comment);
               }
               else
               {

                   bool decoded = false;
                   string path = s;
                   // Files ending in .esce, in any letter case, are first decrypted into a
                   // temporary file, which is deleted after reading.
                   if (s.ToLower().EndsWith(".esce"))
                   {
                       CryptoAdapter ca = new CryptoAdapter();
                       decoded = true;
                       path = Path.GetTempFileName();
                       ca.decrypt(s, path);
                   }

                   ZipInputStream s2 = new ZipInputStream(File.OpenRead(path));
                   ZipEntry theEntry;
                   // Scans every entry and appends the text of each entry named exactly
                   // Comment.txt, read in 2048-byte chunks decoded with encoding.
                   while ((theEntry = s2.GetNextEntry()) != null)
                   {
                       System.Console.WriteLine(theEntry.Name);
                       if (theEntry.Name.Equals(COMMENT_FILE_NAME))
                       {
                           System.Console.WriteLine("comment:" + comment);
                           while (true)
                           {
                               byte[] data = new byte[2048];
                               int size = s2.Read(data, 0, data.Length);
                               if (size <= 0) break;
                               comment += encoding.GetString(data, 0, size);
                           }
                       }
                   }
                   s2.Close();
                   if (decoded)
                       File.Delete(path);
               }
           }
           catch (Exception)
           {
               // Any failure, such as a file that is not a zip archive, keeps whatever comment
               // text was read before it, which may be empty.
               System.Console.WriteLine("Not a .sce file");
           }

           StringBuilder converted_comment = new StringBuilder();
           // Inverse of GetCommentProc: CR and LF are dropped and each tab becomes CRLF, e.g.
           // "a\tb" is returned as "a\r\nb".
           for( int i =0;i<comment.Length;i++)
           {
               if ((comment[i]=='\r')||(comment[i]=='\n'))
               {
                   continue;
               }
               if (comment[i]=='\t')
               {
                   converted_comment.Append("\r\n");
               }
               else
               {
                   converted_comment.Append(comment[i]);
               }
           }
           return converted_comment.ToString();
       }


       void GetCommentProc(string _comment)
       {
           System.Console.WriteLine("comment: " + _comment);
           StringBuilder converted_comment = new StringBuilder();
           for (int i = 0; i < _comment.Length; i++)
           {
               // A CRLF pair or a lone LF becomes one tab, and the LF of a pair is skipped; e.g.
               // "a\r\nb\nc" is stored as "a\tb\tc", while a lone CR is kept.
               if (((i < _comment.Length - 1) && (_comment[i] == '\r')) && (_comment[i + 1] == '\n'))
               {
                   converted_comment.Append("\t");
                   i++;
               }
               else if (_comment[i] == '\n')
               {
                   converted_comment.Append("\t");
               }
               else
               {
                   converted_comment.Append(_comment[i]);
               }
           }
           comment = converted_comment.ToString();
       }
       void GetFileNameProc(string _filename)
       {
           this.fileName = _filename;
           System.Console.WriteLine("filename: " + _filename);
       }
       void SaveMenuButtonClickProc(string notification)
       {
           // A "check" notification only sets the flag; any other value raises SaveMenuButtonClick
           // with empty event data.
           if (notification == "check")
           {
               this.saveMenuChecked = true;
               return;
           }
           if (SaveMenuButtonClick != null)
               SaveMenuButtonClick(new EventArgs());
       }

       public bool OnOKClicked(String path)
       {
           // With no subscriber the path is accepted; with several subscribers, only the last
           // handler's return value is used.
           if (OKClicked != null)
               return OKClicked(path);
           else return true;
       }
   }
}
