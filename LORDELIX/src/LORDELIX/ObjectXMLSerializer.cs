/*
 * Writes an object to a file and reads it back, either as XML through XmlSerializer or as binary
 * through BinaryFormatter, on a plain file path or inside an isolated storage store. The public
 * Load and Save overloads only choose a format and a store, defaulting to XML and the plain file
 * system, and pass the work to one of four private workers. Each worker opens its stream, runs the
 * serializer and closes the stream in a finally block, so exceptions from opening, reading or
 * writing reach the caller unchanged.
 */
using System;

using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

namespace LORDELIX
{
	/// <summary>
	/// Holds no state, so one instance can serve any number of calls.
	/// </summary>
	public class ObjectXMLSerializer
	{
		public ObjectXMLSerializer()
		{
		}
		
		/// <summary>
		/// Reads XML from the plain file system; ObjectToLoad only supplies the type to
		/// deserialize, and the result is a new object, not the one passed in.
		/// </summary>
		public virtual object Load(object ObjectToLoad, string XMLFilePathName)
		{			
			ObjectToLoad = this.LoadFromDocumentFormat(ObjectToLoad,  XMLFilePathName, null);

			return ObjectToLoad;
		}
		
		/// <summary>
		/// Any value other than Binary, including undefined enum values, falls through to the XML
		/// path.
		/// </summary>
		public virtual object Load(object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat)
		{
			switch(SerializedFormat)
			{
				case SerializedFormatType.Binary :
					ObjectToLoad = this.LoadFromBinaryFormat(ObjectToLoad,  XMLFilePathName, null);
					break;
				case SerializedFormatType.Document :
				default :
					ObjectToLoad = this.LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName, null);
					break;
			}
			
			return ObjectToLoad;
		}
		
		/// <summary>
		/// Same dispatch as the three-argument overload, but a non-null isolatedStorageFolder opens
		/// the file inside that store instead of on disk.
		/// </summary>
		public virtual object Load(object ObjectToLoad, string XMLFilePathName, SerializedFormatType SerializedFormat, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{
			switch(SerializedFormat)
			{
				case SerializedFormatType.Binary :
					ObjectToLoad = this.LoadFromBinaryFormat(ObjectToLoad,  XMLFilePathName, isolatedStorageFolder);
					break;
				case SerializedFormatType.Document :
				default :
					ObjectToLoad = this.LoadFromDocumentFormat(ObjectToLoad, XMLFilePathName, isolatedStorageFolder);
					break;
			}
			
			return ObjectToLoad;
		}
	
		public virtual object Load(object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{			
			ObjectToLoad = this.LoadFromDocumentFormat(ObjectToLoad,  XMLFilePathName, isolatedStorageFolder);

			return ObjectToLoad;
		}

		/// <summary>
		/// ObjectToLoad is not used here, because BinaryFormatter reads the type from the stream
		/// itself. FileMode.Open throws if the file does not exist.
		/// </summary>
		private object LoadFromBinaryFormat(object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{
			BinaryFormatter BinaryFormatter = null;
			FileStream FileStream = null;
			
			try
			{
				BinaryFormatter = new BinaryFormatter();

				if (isolatedStorageFolder == null)
				{
					FileStream = new FileStream(XMLFilePathName, FileMode.Open);
				}
				else
				{
					FileStream = new IsolatedStorageFileStream(XMLFilePathName, FileMode.Open, isolatedStorageFolder);
				}

				// Returning inside try still runs the finally, so the stream is closed after
				// deserializing.
				return BinaryFormatter.Deserialize(FileStream);
			}
			finally
			{
				if (FileStream != null)
					FileStream.Close();
			}
		}

		/// <summary>
		/// The runtime type of ObjectToLoad, not its declared type, builds the serializer, so a
		/// null ObjectToLoad throws before any file is opened, and a file whose root element does
		/// not match that type fails in Deserialize.
		/// </summary>
		private object LoadFromDocumentFormat(object ObjectToLoad, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{
			Type ObjectToLoadType;
			XmlSerializer XmlSerializer ;			
			TextReader TextReader = null;
			
			try
			{
				ObjectToLoadType = ObjectToLoad.GetType();
				XmlSerializer = new XmlSerializer(ObjectToLoadType);
				
				if (isolatedStorageFolder == null)
				{
					TextReader = new StreamReader(XMLFilePathName);
				}
				else
				{
					TextReader = new StreamReader(new IsolatedStorageFileStream(XMLFilePathName, FileMode.Open, isolatedStorageFolder));
				}			

				ObjectToLoad = XmlSerializer.Deserialize(TextReader);
			}
			finally
			{
				// Closing the reader also closes the file or isolated storage stream it wraps.
				if (TextReader != null)
					TextReader.Close();
			}
			
			return ObjectToLoad;
		}



		/// <summary>
		/// Saves the specified object to its Memento Representation in XML format
		/// </summary>
		/// <param name="XMLFilePathName">The path and name of the target ie. - C:\directory\file.xml</param>
		public virtual bool Save(object ObjectToSave, string XMLFilePathName)
		{			
			// Returns true on success; a failure throws out of SaveToDocumentFormat instead of
			// returning false.
			bool returnValue = false;
			
			returnValue = this.SaveToDocumentFormat(ObjectToSave, XMLFilePathName, null);
	      
			return returnValue;
		}
		
		public virtual bool Save(object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat)
		{
			bool returnValue = false;
			
			switch(SerializedFormat)
			{
				case SerializedFormatType.Binary :
					returnValue = this.SaveToBinaryFormat(ObjectToSave, XMLFilePathName, null);
					break;
				case SerializedFormatType.Document :
				default :
					returnValue = this.SaveToDocumentFormat(ObjectToSave, XMLFilePathName, null);
					break;
			}
			
			return returnValue;
		}
		
		public virtual bool Save(object ObjectToSave, string XMLFilePathName, SerializedFormatType SerializedFormat, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{
			bool returnValue = false;
			
			switch(SerializedFormat)
			{
				case SerializedFormatType.Binary :
					returnValue = this.SaveToBinaryFormat(ObjectToSave, XMLFilePathName, isolatedStorageFolder);
					break;
				case SerializedFormatType.Document :
				default :
					returnValue = this.SaveToDocumentFormat(ObjectToSave, XMLFilePathName, isolatedStorageFolder);
					break;
			}
			
			return returnValue;
		}
	
		public virtual bool Save(object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{			
			bool returnValue = false;
			
			returnValue = this.SaveToDocumentFormat(ObjectToSave, XMLFilePathName, isolatedStorageFolder);
	      
			return returnValue;
		}
		
		/// <summary>
		/// A StreamWriter on a path creates the file or overwrites an existing one, matching
		/// FileMode.Create on the isolated storage branch, so a save replaces the whole previous
		/// content.
		/// </summary>
		private bool SaveToDocumentFormat(object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{			
			Type objectToSaveType;
			XmlSerializer XmlSerializer ;			
			TextWriter TextWriter = null;
			bool successful = false;
			
			try
			{
				objectToSaveType = ObjectToSave.GetType();
				XmlSerializer = new XmlSerializer(objectToSaveType);

				if (isolatedStorageFolder == null)
				{
					TextWriter = new StreamWriter(XMLFilePathName);
				}
				else
				{
					TextWriter = new StreamWriter(new IsolatedStorageFileStream(XMLFilePathName, FileMode.Create, isolatedStorageFolder));
				}

				XmlSerializer.Serialize(TextWriter, ObjectToSave);
				
				// Reached only if Serialize did not throw; otherwise the exception passes through
				// finally to the caller, so this method never returns false.
				successful = true;
			}
			finally
			{
				if (TextWriter != null)
					TextWriter.Close();
			}
			
			return successful;
		}

		/// <summary>
		/// The object's type must be serializable for BinaryFormatter, or Serialize throws.
		/// </summary>
		private bool SaveToBinaryFormat(object ObjectToSave, string XMLFilePathName, System.IO.IsolatedStorage.IsolatedStorageFile isolatedStorageFolder)
		{
			BinaryFormatter BinaryFormatter = null;
			FileStream FileStream = null;
			bool successful = false;
			
			try
			{
				BinaryFormatter = new BinaryFormatter();

				if (isolatedStorageFolder == null)
				{
					FileStream = new FileStream(XMLFilePathName, FileMode.Create);
				}
				else
				{
					FileStream = new IsolatedStorageFileStream(XMLFilePathName, FileMode.Create, isolatedStorageFolder);
				}
				BinaryFormatter.Serialize(FileStream, ObjectToSave);
				
				successful = true;
			}
			finally
			{
				if (FileStream != null)
					FileStream.Close();
			}
			
			return successful;
		}
		

		
	}
}
