/*
 * Appends exception reports, prefixed by a context line, to the first log file that accepts them:
 * last-error.log under Paths.Root, then a file in the temp folder. It returns the path written, or
 * a message saying the write failed. One lock guards the shared last-write state used to skip
 * repeats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ProductionControl.Local {
	public static class ErrorLog {
		static readonly object Gate = new object();
		static string lastError;
		static string lastPath;
		static DateTime lastWrite;

		public static string Write(Exception error,string context) {lock(Gate){
			string text=context+Environment.NewLine+error;
			// Texts over 65536 characters keep the first and last 32768 characters, with a marker
			// between them.
			if(text.Length>65536)text=text.Substring(0,32768)+"\n[Сообщение сокращено]\n"+text.Substring(text.Length-32768);
			// Cascading WPF handlers may report the same defect many times. Keep
			// the first complete report, but do not rewrite identical text.
			if(text==lastError && DateTime.UtcNow-lastWrite<TimeSpan.FromMinutes(1))return lastPath;
			var paths=new List<string>();
			try{paths.Add(Path.Combine(Paths.Root,"last-error.log"));}catch(Exception){}
			try{paths.Add(Path.Combine(Path.GetTempPath(),"ProductionControl-last-error.log"));}catch(Exception){}
			var record=DateTime.Now.ToString("s")+Environment.NewLine+text+Environment.NewLine+Environment.NewLine;
			foreach(string path in paths){try{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// If this append would take the file past 1 MiB, the file is first copied over
				// .previous and emptied, so about two files of that size remain.
				if(File.Exists(path) && new FileInfo(path).Length+Encoding.UTF8.GetByteCount(record)>1024*1024){File.Copy(path,path+".previous",true);File.WriteAllText(path,"",Encoding.UTF8);}
				File.AppendAllText(path,record,Encoding.UTF8);
				// Duplicate tracking is updated only after a successful append, so identical text
				// that failed to write is tried again.
				lastError=text;lastPath=path;lastWrite=DateTime.UtcNow;
				return path;
			}catch(Exception){}}
			return "не удалось записать; скопируйте текст сообщения";
		}}
	}
}
