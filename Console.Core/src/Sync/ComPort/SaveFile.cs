/*
 * Turns a user-entered file name into the name a fetched data file is saved under, adding the
 * chosen type's default extension when none is given. The constructor works the result out once
 * and stores it in DataFileName, and GetDefaultFileExt maps each type to its lower-case extension.
 */
namespace Console.Core.Sync.ComPort
{
  class SaveFile
  {
    public readonly string DataFileName = "";

    public SaveFile( string fileNameAndExtNoPath, Console.Model.DataFileType type )
    {
      string ext = "";
      string filename = "";
      fileNameAndExtNoPath = fileNameAndExtNoPath.Trim();

      if ( fileNameAndExtNoPath == "" || fileNameAndExtNoPath == "." )
      {
        DataFileName = "";
        return;
      }

      // Only the text after the last dot counts as the extension, and earlier dots stay in the
      // name: "run.2.csv" gives the name "run.2" and the extension "csv".
      string[] nameParts = fileNameAndExtNoPath.Split( '.' );
      if ( nameParts.Length > 1 )
      {
        for ( int i = 0 ; i < nameParts.Length - 1 ; ++i )
        {
          filename += nameParts[ i ] + ".";
        }

        filename = filename.Remove( filename.Length - 1 ).Trim();
        ext = nameParts[ nameParts.Length - 1 ].Trim();
      }
      else
      {
        filename = fileNameAndExtNoPath;
      }

      //stuff went on before the final period.
      if ( ext != "" )
      {
        ext = "." + ext;

        //Empty file name
        if ( filename == "" )
        {
          // A bare extension that equals the type's default, such as ".csv" with CSV, leaves
          // DataFileName empty. Any other bare extension becomes a wildcard, such as "*.xls".
          if ( ext.ToLower() == GetDefaultFileExt( type ) )
          {
            ext = "";
          }
          else
          {
            filename = "*";
          }
        }
        DataFileName = filename + ext;
      }
      else
      {
        // No extension, which includes a trailing dot as in "run.", gets the default one, so "run"
        // with TXT becomes "run.txt".
        DataFileName = filename + GetDefaultFileExt( type );
      }
    }

    public static string GetDefaultFileExt(Model.DataFileType type)
    {
      switch (type)
      {
        // Any type without its own case falls back to ".txt".
        default:
        case Model.DataFileType.TXT:
          return ".txt";

        case Model.DataFileType.CSV:
          return ".csv";

        case Model.DataFileType.XLS:
          return ".xls";
      }
    }
  }
}
