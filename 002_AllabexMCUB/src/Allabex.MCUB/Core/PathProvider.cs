using System;
using System.IO;
using Allabex;
using Allabex.MCUB.Core;

namespace Allabex.MCUB.Core
{
  /// <summary>
  /// All paths are built from Base.Vars.BaseDir with forward slashes. Each method that touches disk
  /// creates the folder if it is missing, and logs then rethrows on failure.
  /// </summary>
  public class PathProvider
  {
    /// <summary>
    /// Возвращает абсолютный путь каталога временного каталога сервера
    /// для кеширования отчетов
    /// </summary>
    /// <returns></returns>
    public static string RepGenCashe()
    {
      // MapPhisical has already created TEMP, so only the RepGenCashe subfolder can still be
      // missing here.
      string folder = string.Format( "{0}/RepGenCashe",MapPhisical( "TEMP" ) );
      try
      {
        if ( !Directory.Exists( folder ) )
          Directory.CreateDirectory( folder );
      }
      catch( Exception ex )
      {
        Logger.Error( "Ошибка создания временной папки (...RepGenCashe...).", ex );
        // A bare throw keeps the original stack trace after logging.
        throw;
      }
      return folder;
    }

    /// <summary>
    /// Возвращает абсолютный путь временного каталога для сервера
    /// </summary>
    /// <param name="subFolder">Параметры создания и возврата пути </param>
    /// <returns></returns>
    public static string MapCommonPhisical( string subFolder )
    {
      string folder = string.Format( "{0}/{1}", MapPhisical( "TEMP" ), subFolder );
      try
      {
        if ( !Directory.Exists( folder ) )
          Directory.CreateDirectory( folder );
      }
      catch( Exception ex )
      {
        Logger.Error( "Ошибка создания временного каталога.", ex );
        throw;
      }
      return folder;
    }

    /// <summary>
    /// Возвращает виртуальный путь временного каталога для сервера
    /// </summary>
    /// <param name="subFolder">Параметры создания и возврата пути </param>
    /// <returns></returns>
    public static string MapCommonVirtual( string subFolder )
    {
      // The physical folder is created so that the returned URL, BaseAppPath + "TEMP/" +
      // subFolder, points at an existing directory.
      string folder = string.Format( "{0}/{1}", MapPhisical( "TEMP" ), subFolder );
      try
      {
        if ( !Directory.Exists( folder ) )
          Directory.CreateDirectory( folder );
      }
      catch( Exception ex )
      {
        Logger.Error( "Ошибка создания временного каталога.", ex );
        throw;
      }
      return Base.Vars.BaseAppPath + "TEMP/" + subFolder;
    }

    /// <summary>
    /// Возвращает виртуальный путь к каталогу для отчётов
    /// </summary>
    /// <param name="Excel">excel? </param>
    /// <param name="link">name? </param>
    /// <returns>Путь</returns>
    public static string MapVirtualRepGen( bool Excel, string link )
    {
      // With Excel=true and link="a" the result is BaseAppPath + "TEMP/Report/Excel/a". Nothing is
      // created on disk here, unlike MapPhisicalRepGen.
      string subdir="";
      if ( Excel ) subdir="Excel/";
      if ( !string.IsNullOrEmpty(link) ) subdir+= link;
      string folder= string.Format("TEMP/Report/{0}", subdir);
      folder=Base.Vars.BaseAppPath+folder;

      return folder;
    }

    /// <summary>
    /// Возвращает путь в сервере к каталогу для отчётов
    /// </summary>
    /// <param name="Excel">excel?</param>
    /// <param name="link">name?</param>
    public static string MapPhisicalRepGen( bool Excel, string link )
    {
      string subdir="";
      if ( Excel ) subdir="Excel/";
      if ( !string.IsNullOrEmpty(link) ) subdir+= link;
      // MapPhisical already creates the whole path, because Directory.CreateDirectory also makes
      // missing parent folders.
      string folder = MapPhisical(string.Format("TEMP/Report/{0}",subdir));
      try
      {
        if ( !Directory.Exists( folder ) )
          Directory.CreateDirectory( folder );
      }
      catch( Exception ex )
      {
        Logger.Error( "Ошибка создания временного каталога.", ex );
        throw;
      }
      return folder;
    }

    /// <summary>
    /// Возвращает путь в сервере и создает каталог
    /// </summary>
    /// <param name="subFolder"></param>
    /// <returns></returns>
    public static string MapPhisical( string subFolder )
    {
      // BaseDir always ends in "/", so subFolder should not start with a slash. For "TEMP" the
      // result is BaseDir + "TEMP".
      string folder = string.Format( "{0}{1}",Base.Vars.BaseDir, subFolder );
      try
      {
        if ( !Directory.Exists( folder ) )
          Directory.CreateDirectory( folder );
      }
      catch( Exception ex )
      {
        Logger.Error( "Ошибка создания каталога.", ex );
        throw;
      }
      return folder;
    }

     
  }
}
