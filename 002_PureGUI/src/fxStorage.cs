/*
 * Stores objects as JSON through EncryptedFile. SerializeJSONToStorage is a coroutine that
 * serializes with JsonFx and yields each frame until the save callback fires.
 * DeserializaJSONFromStorage loads and parses a file and passes the result to a callback.
 */
using System;
using System.Collections;
using System.IO;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using Facebook.Unity;
using Ionic.Zip;
using UnityEngine;

// Adds szyfrowanie dostarczane przez EncryptedFile

public class fxStorage : MonoBehaviour{

  public static IEnumerator SerializeJSONToStorage(string path, object data){

    var dataJSON = JsonWriter.Serialize(data);
    var waiting = true;

    EncryptedFile.SaveData(path, dataJSON, () => { waiting = false; });

    while (waiting){
      yield return null;
    }

    zalleZo.Debug("fxStorage -> SerializeJSONToStorage", "===DATA SAVED TO DISC===");

  }

  public static void DeserializaJSONFromStorage<T>(string path, Action<T> cb) where T : class{

    // A missing file calls back with null at once, before any load starts.
    if (!File.Exists(path)){
      cb(default(T));
      return;
    }
    
    EncryptedFile.LoadData(path, (string dataStr) => {

      var data = default(T);

      // Empty content or a parse exception leaves data null, so callers handle null instead of
      // catching errors.
      try{
        if (!string.IsNullOrEmpty(dataStr)){
          data = JsonReader.Deserialize<T>(dataStr);
        }
      } catch (Exception err){
        zalleZo.Error(err);
      }

      zalleZo.Debug("fxStorage -> DeserializaJSONFromStorage", "===DATA LOADED FROM DISC===");

      cb(data);
    });

  }

}
