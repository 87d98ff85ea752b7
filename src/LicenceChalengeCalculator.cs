/*
 * Derives values from licence keys. A key and a challenge GUID are turned into a salted SHA-256
 * response, the same response with an empty challenge gives a stable user id, four check
 * characters are tested for a quick format check, and a salted hash gives a scrambled key.
 * Everything is static and depends only on the inputs and the constant tables.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class LicenceChalengeCalculator
{
    // placeholder for the 256 secret scramble primes
    static int[] scramblePrimes = new int[256];

    const string ch = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    const string scrambleSalt = "SCRAMBLE_SALT_PLACEHOLDER";


    public static string GetChallengeResponse(string key, Guid challenge)
    {
        SHA256 hashAlgorithm = SHA256.Create();
        byte[] challengeBytes = challenge.ToByteArray();

        // Byte 0 of the challenge, taken mod 16, picks one of the 16 challenge bytes, and that
        // byte (0–255) indexes the 256-entry prime table. For example, byte 0 = 20 gives 20 % 16 =
        // 4, so challengeBytes[4] selects the prime.
        int sp1 = scramblePrimes[Convert.ToInt32(challengeBytes[Convert.ToInt32(challengeBytes[0])%16])];
        int sp2 = scramblePrimes[Convert.ToInt32(challengeBytes[Convert.ToInt32(challengeBytes[1])%16])];
        int sp3 = scramblePrimes[Convert.ToInt32(challengeBytes[Convert.ToInt32(challengeBytes[2])%16])];

        byte[] resBytes = key.Select(x => CharToScrambleByte(x, sp1, sp2, sp3)).ToArray();
        // Union is a set union, so repeated byte values are kept only once, in first-seen order,
        // before hashing.
        byte[] res = hashAlgorithm.ComputeHash(resBytes.Union(challengeBytes).ToArray());

        string returnString = Convert.ToBase64String(res);
        return returnString;
    }

    public static Guid GetUserIdFromLicenceKey(string licenceKey)
    {
        // With a fixed challenge the response depends only on the key, so the id is repeatable.
        // The first 16 of the 32 hash bytes become the GUID.
        byte[] values = Convert.FromBase64String(GetChallengeResponse(licenceKey, Guid.Empty));

        return new Guid(values.Take(16).ToArray());
    }

    static byte CharToScrambleByte(char c, int sp1, int sp2, int sp3)
    {
        // The int product may wrap. The ushort cast keeps the low 16 bits, and % 256 then always
        // lands in 0–255, so ToByte cannot throw.
        return Convert.ToByte( (ushort)(c * sp1 * sp2 * sp3) % 256);
    }

    public static bool LicenceAppearsValid(string licenceKey)
    {
        // placeholder for the secret check salts
        int[] salts = { 0, 0, 0, 0 };
        // With hyphens removed the key needs at least 20 characters; a shorter key throws on
        // indexing. Positions 2, 3, 8 and 10 must each equal the check character built from four
        // other positions.
        string testKey = licenceKey.Replace("-", string.Empty);
        return CheckChar(testKey[5], testKey[9], testKey[13], testKey[19], salts[0]) == testKey[2] &&
               CheckChar(testKey[6], testKey[7], testKey[14], testKey[18], salts[1]) == testKey[3] &&
               CheckChar(testKey[0], testKey[4], testKey[16], testKey[17], salts[2]) == testKey[8] &&
               CheckChar(testKey[1], testKey[11], testKey[12], testKey[15], salts[3]) == testKey[10];
    }

    public static char CheckChar(char c1, char c2, char c3, char c4, int salt)
    {
        int iC1 = ch.IndexOf(c1);
        int iC2 = ch.IndexOf(c2);
        int iC3 = ch.IndexOf(c3);
        int iC4 = ch.IndexOf(c4);

        // A character outside the 36-symbol alphabet counts as -1. Long arithmetic keeps the
        // product from overflowing before % 36 picks the output symbol.
        return ch[(int) (((long)iC1 + iC2)*((long)iC3 + iC4)*salt%36)];
    }

    public static string ScrambleLicenceKey(string licenceKey)
    {
        // Returns the Base64 of a SHA-256 over the UTF-8 bytes of salt plus key, always 44
        // characters long.
        string rv = Convert.ToBase64String((SHA256.Create()).ComputeHash(Encoding.UTF8.GetBytes(scrambleSalt + licenceKey)));
        return rv;
    }
}
