/*
 * Read-only description of one service test. The name is required, and a null name throws
 * ArgumentNullException. Description, support flag and password are optional and are stored
 * exactly as passed, so a null given for them stays null.
 */
using System;

namespace SeldeVo
{
    public class ServiceTest
    {
        public ServiceTest(int id, string name, string description = "", bool isSupported = true, string password = "")
        {
            ID = id;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description;
            IsSupported = isSupported;
            Password = password;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool IsSupported { get; private set; }
        public string Password { get; private set; } = "";
    }
}
