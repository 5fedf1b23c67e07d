using System;
using System.Text;
using System.IO;
using CryptoAdapterNS;
using NetClientLib;
using Simbox.Client;

namespace ObsaVex
{
	public class ScenarioExtractor
	{
		public static string getComment(String scenarioFilePath)
		{
			if (Simbox.Client.SimboxManager.IsSimStoreScenario(scenarioFilePath))
			{
				string comment;
				Result res = Simbox.Client.SimboxManager.LoadCommentDirect(scenarioFilePath, out comment);
				if (res == Result.Ok)
					return convertComment(comment);
				else
				{
					NetDataLib.ClientWarningManager.get().reportTrace(string.Format("Could not extract comment from SimStore file '{0}'", scenarioFilePath));
					return null;
				}
            }
			else
			{
				// Other scenario files are read as a zip-like archive containing Comment.txt.
				return convertComment(extractFileAsString(scenarioFilePath, "Comment.txt", System.Text.Encoding.UTF8));
			}
		}

		/// <summary>
		/// Line breaks are dropped and tabs become CRLF, so the tab acts as the stored line
		/// separator.
		/// </summary>
		private static string convertComment(string comment)
		{
			StringBuilder tempString=new StringBuilder();

			for(int i=0;i<comment.Length;i++)
			{
				if(comment[i] == '\r' || comment[i] == '\n')
				{
					//do nothing - remove line breaks
				}
				else if(comment[i] == '\t')
				{
					tempString.Append("\r\n");
				}
            
				else
				{
					tempString.Append(comment[i]);
				}
			}

			return tempString.ToString();

		}

		/// <summary>
		/// This function takes a file that has filestructure as given by TurboZip saveformat
		/// and returns a string containing the bytes of the file
		/// if it cannot be loaded an empty string is returned
		/// </summary>
		/// <param name="fileToExtract"> file to extract</param>
		private static string extractFileAsString(String zipArchive,String fileToExtract)
		{
			return extractFileAsString(zipArchive, fileToExtract, Encoding.UTF7);
		}

		private static string extractFileAsString(String zipArchive,String fileToExtract, Encoding encoding)
		{

			// The extension check is case-sensitive, so ".SCE" throws.
			if(Path.GetExtension(zipArchive).CompareTo(".sce")!=0 &&
				Path.GetExtension(zipArchive).CompareTo(".scb")!=0 &&
				Path.GetExtension(zipArchive).CompareTo(".esce")!=0 )
			{
				throw new Exception("Can only handle scenario files");
			}

			
			FileStream fs = null;
			BinaryReader br = null;

			try
			{
				if (Path.GetExtension(zipArchive).ToLower() != ".esce")
				{
					fs = File.OpenRead(zipArchive);
					br = new BinaryReader(fs);
				}
				else
				{
					CryptoAdapter decryptor = new CryptoAdapter();
					br = new BinaryReader(decryptor.decryptScenarioToMemoryStream(zipArchive));
				}
			}
			catch (Exception e)
			{
				NetDataLib.ClientWarningManager.get().reportException(e);
				return "";
			}

			// Walks local file headers; after 18 bytes come sizes and name and extra lengths, and
			// no decompression is done.
			int filenamelength = fileToExtract.Length;
		
			//Search though files
			while(br.PeekChar()!=-1)
			{
				//Skip file stamp = 18 bytes
				br.BaseStream.Position+=18;

				Int32 CompressedSize = br.ReadInt32();
				Int32 UncompressedSize = br.ReadInt32();

				Int16 FilenameLength = br.ReadInt16();
				Int16 ExtraLength = br.ReadInt16();

				//Check for correct file name
				if(FilenameLength == filenamelength)
				{
					// Names are compared only when their lengths match, which skips decoding the
					// others.
					if(Encoding.UTF7.GetString(br.ReadBytes(FilenameLength)).Equals(fileToExtract))
					{
						//Skip the rest of the fileheader
						br.BaseStream.Position+=ExtraLength;
				
						string returnValue=encoding.GetString(br.ReadBytes(CompressedSize));

						br.Close();
						if(fs!=null) 
						{
							fs.Close();
						}

						return returnValue;
					}
					//No name match, move to next file
					br.BaseStream.Position+=ExtraLength+CompressedSize;
				}
				else
				{
					//No size match, move to next file
					br.BaseStream.Position+=FilenameLength+ExtraLength+CompressedSize;
				}
			}
			br.Close();
			if(fs!=null)
			{
				fs.Close();
			}
			
			return "";
		}
	}
}
