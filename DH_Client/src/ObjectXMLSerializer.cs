/*
 * Reads and writes whole objects to a file, either as XML through XmlSerializer or in binary
 * through BinaryFormatter, and either at a plain path or inside an isolated storage store. The
 * public Load and Save overloads only pick the format and the store, then forward to private
 * workers that open the stream, convert the object and close the stream in a finally block.
 * Document is the fallback for every format value other than Binary. Errors from opening or
 * parsing are not caught, so they reach the caller as exceptions.
 */
using System;

using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

namespace DH_Client
{
	/// <summary>
	/// Summary description for ObjectXMLSerializer.
	/// </summary>
	public class ObjectXMLSerializer
	{
		public ObjectXMLSerializer()
		{
		}

		/// <summary>
		/// The argument only supplies a runtime type; the result is a new instance read from the
		/// file, so callers must use the return value.
		/// </summary>
		public virtual object Load(object ObjectToLoad
			, String XMLFilePathName)
		{

			ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad,XMLFilePathName,null);            
			return ObjectToLoad;
		}

		/// <summary>
		/// The array's own runtime type picks the XML shape, so passing a string[] reads back a
		/// string[], returned through array covariance as object[].
		/// </summary>
		public virtual object[] LoadObjects(object[] ObjectToLoad
			, String XMLFilePathName)
		{

			ObjectToLoad = LoadFromDocumentFormat_Objects(ObjectToLoad,XMLFilePathName,null);            
			return ObjectToLoad;
		}


		public virtual object Load(object ObjectToLoad
			, String XMLFilePathName
			, SerializedFormatType SerializedFormat)
		{
			// The default label shares the Document branch, so an undefined enum value also loads
			// as XML.
			switch (SerializedFormat) 
			{
				case SerializedFormatType.Document : 
				default :
					ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad,XMLFilePathName,null);
					break;

				case SerializedFormatType.Binary : 
					ObjectToLoad = LoadFromBinaryFormat(ObjectToLoad,XMLFilePathName,null);
					break;
			}
			return ObjectToLoad;
		}

		public virtual object Load(object ObjectToLoad
			, String XMLFilePathName
			, SerializedFormatType SerializedFormat
			, IsolatedStorageFile isolatedStorageFolder)
		{
			switch (SerializedFormat) 
			{
				case SerializedFormatType.Document : 
				default :
					ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad,XMLFilePathName,isolatedStorageFolder);
					break;

				case SerializedFormatType.Binary : 
					ObjectToLoad = LoadFromBinaryFormat(ObjectToLoad,XMLFilePathName,isolatedStorageFolder);
					break;
			}
			return ObjectToLoad;
		}


		public virtual object Load(object ObjectToLoad
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			ObjectToLoad = LoadFromDocumentFormat(ObjectToLoad,XMLFilePathName,isolatedStorageFolder);            
			return ObjectToLoad;
		}



		/// <summary>
		/// ObjectToLoad is not used here, because the binary stream carries its own type
		/// information; FileMode.Open throws if the file is absent.
		/// </summary>
		private object LoadFromBinaryFormat(object ObjectToLoad
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{   
			FileStream fs = null;
			try  
			{
				BinaryFormatter formatter = new BinaryFormatter();
				if (isolatedStorageFolder == null) 
				{
					fs = new FileStream(XMLFilePathName, FileMode.Open);
				} 
				else 
				{
					fs = new IsolatedStorageFileStream(XMLFilePathName, FileMode.Open, isolatedStorageFolder);
				}			
				// Returning from inside try still runs the finally block, so the stream is closed
				// after Deserialize finishes.
				return formatter.Deserialize(fs);
			}
			finally 
			{ 
				if (fs!=null) 
				{
					fs.Close();
				}
			}
		}
     
		/// <summary>
		/// ObjectToLoad must be non-null, since GetType is called on it before any file is opened.
		/// </summary>
		private object LoadFromDocumentFormat(object ObjectToLoad
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			TextReader fileStream = null;
			try
			{
				Type objectType = ObjectToLoad.GetType();
				// The serializer is built for the concrete runtime type, so the sample must be an
				// instance of exactly the type stored in the file.
				XmlSerializer serializer = new XmlSerializer(objectType);
				if (isolatedStorageFolder == null) 
				{
					fileStream = new StreamReader(XMLFilePathName);
				} 
				else 
				{
					// Closing the StreamReader in finally also closes the wrapped isolated storage
					// stream.
					fileStream = new StreamReader( new IsolatedStorageFileStream(XMLFilePathName, FileMode.Open, isolatedStorageFolder));
				}			
				ObjectToLoad = serializer.Deserialize(fileStream);
			}        
			finally 
			{
				if (fileStream!=null) 
					fileStream.Close();
			}
			return ObjectToLoad;
		}

		private object[] LoadFromDocumentFormat_Objects(object[] ObjectToLoad
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			TextReader fileStream = null;
			try
			{
				Type objectType = ObjectToLoad.GetType();
				XmlSerializer serializer = new XmlSerializer(objectType);
				if (isolatedStorageFolder == null) 
				{
					fileStream = new StreamReader(XMLFilePathName);
				} 
				else 
				{
					fileStream = new StreamReader( new IsolatedStorageFileStream(XMLFilePathName, FileMode.Open, isolatedStorageFolder));
				}			
				// The deserialized array is cast back to object[]; a file whose root is not an
				// array of the sample's type throws here.
				ObjectToLoad = (object[])serializer.Deserialize(fileStream);
			}        
			finally 
			{
				if (fileStream!=null) 
					fileStream.Close();
			}
			return ObjectToLoad;
		}
   
		public virtual Boolean Save(object ObjectToSave
			, String XMLFilePathName)
		{
			return SaveToDocumentFormat(ObjectToSave,XMLFilePathName,null);            
		}


		public virtual Boolean Save(object ObjectToSave
			, String XMLFilePathName
			, SerializedFormatType SerializedFormat)
		{
			switch (SerializedFormat) 
			{
				case SerializedFormatType.Document : 
				default :
					return SaveToDocumentFormat(ObjectToSave,XMLFilePathName,null);            
				case SerializedFormatType.Binary : 
					return SaveToBinaryFormat(ObjectToSave,XMLFilePathName,null);       
			}
		}

		public virtual Boolean Save(object ObjectToSave
			, String XMLFilePathName
			, SerializedFormatType SerializedFormat
			, IsolatedStorageFile isolatedStorageFolder)
		{
			switch (SerializedFormat) 
			{
				case SerializedFormatType.Document : 
				default :
					return SaveToDocumentFormat(ObjectToSave,XMLFilePathName,isolatedStorageFolder);            
				case SerializedFormatType.Binary : 
					return SaveToBinaryFormat(ObjectToSave,XMLFilePathName,isolatedStorageFolder);       
			}
		}

		public virtual Boolean Save(object ObjectToSave
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			return SaveToDocumentFormat(ObjectToSave,XMLFilePathName,isolatedStorageFolder);            
		}
    
		/// <summary>
		/// Both branches truncate any existing file: StreamWriter on a path overwrites it, and
		/// FileMode.Create does the same in the isolated store.
		/// </summary>
		private Boolean SaveToDocumentFormat(object ObjectToSave
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			TextWriter fileStream = null;
            
			Boolean success = false;
			try 			
			{
				Type objectType = ObjectToSave.GetType();
				XmlSerializer serializer = new XmlSerializer(objectType);
				if (isolatedStorageFolder == null) 
				{
					fileStream = new StreamWriter(XMLFilePathName);
				} 
				else 
				{
					fileStream = new StreamWriter( new IsolatedStorageFileStream(XMLFilePathName, FileMode.Create, isolatedStorageFolder));
				}
                
				serializer.Serialize(fileStream, ObjectToSave);
				// success turns true only after Serialize returns; because exceptions propagate,
				// the method either returns true or throws.
				success = true;
			}
			finally 
			{
				// Close flushes the writer's buffered text, so skipping it could leave a truncated
				// XML file.
				if (fileStream!=null) 
					fileStream.Close();
			}
			return success;     
		}

     
		/// <summary>
		/// BinaryFormatter writes the full object graph with type information, so every type in it
		/// must be marked Serializable.
		/// </summary>
		private Boolean SaveToBinaryFormat(object ObjectToSave
			, String XMLFilePathName
			, IsolatedStorageFile isolatedStorageFolder)
		{
			FileStream fs = null;
			Boolean success = false;
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				if (isolatedStorageFolder == null) 
				{
					fs = new FileStream(XMLFilePathName, FileMode.Create);
				} 
				else 
				{ 
					fs = new IsolatedStorageFileStream(XMLFilePathName, FileMode.Create, isolatedStorageFolder);
				}			

				formatter.Serialize(fs, ObjectToSave);
				success = true;
			}
			finally 
			{ 
				if (fs!=null) 
				{
					fs.Close();
				}
			}
			return success;
		}
	}
}
