/*
 * Computes the MD5 digest of a string's UTF-8 bytes. It returns the digest as lowercase
 * hexadecimal text, with every byte written as two digits.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

[NotRenamed]
[NotConverted]
public static class MD5Wrapper
{
    [NotRenamed]
    public static string Md5Sum(string strToEncrypt) {
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] bytes = encoding.GetBytes( strToEncrypt );

        // hash bytes
        MD5CryptoServiceProvider md5 =new MD5CryptoServiceProvider();
        byte[] hashBytes= md5.ComputeHash(bytes);
 
        // Convert the hash bytes to a string (base 16)
        string hashString = "";
 
        for ( int i = 0; i < hashBytes.Length; i++ ) {
            // Convert.ToString with base 16 gives lowercase hex and drops leading zeros, so
            // PadLeft(2) turns a byte of 0x0A into "0a" rather than "a". The 16-byte digest
            // therefore always yields 32 characters, and the final PadLeft(32) changes nothing.
            hashString += System.Convert.ToString( hashBytes[i], 16 ).PadLeft( 2, '0' );
        }
 
        return hashString.PadLeft( 32, '0' );
    }
}
