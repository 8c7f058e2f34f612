namespace DALVIREX
{
    /// <summary>
    /// The spoken phrases the controller can announce and the clips they are made of. Both
    /// enums number from 0 with no gap: the tables of the audio zone are indexed by them, and a
    /// clip's number names its file, Files/Audio/SND###.
    /// </summary>
    public static class mcsaudio
    {
        public enum phrase_id
        {
            ApplyHandbrake,
            GatewayDisabled,
            GatewayEnabled,
            PrimaryBatteryFault,
            PrimaryBatteryWarning,
            SecondaryBatteryFault,
            SecondaryBatteryWarning
        }

        public enum aud_id
        {
            Apply,
            Handbrake,
            Gateway,
            Disabled,
            Enabled,
            Primary,
            Secondary,
            Battery,
            Fault,
            Warning
        }

        public class phrase
        {
            public phrase_id id;
            public aud_id[] aud;
            public bool used;

            public phrase(phrase_id id, params aud_id[] aud)
            {
                this.id = id;
                this.aud = aud;
            }
        }

        public static phrase[] phrases =
        {
            new phrase(phrase_id.ApplyHandbrake, aud_id.Apply, aud_id.Handbrake),
            new phrase(phrase_id.GatewayDisabled, aud_id.Gateway, aud_id.Disabled),
            new phrase(phrase_id.GatewayEnabled, aud_id.Gateway, aud_id.Enabled),
            new phrase(phrase_id.PrimaryBatteryFault, aud_id.Primary, aud_id.Battery, aud_id.Fault),
            new phrase(phrase_id.PrimaryBatteryWarning, aud_id.Primary, aud_id.Battery, aud_id.Warning),
            new phrase(phrase_id.SecondaryBatteryFault, aud_id.Secondary, aud_id.Battery, aud_id.Fault),
            new phrase(phrase_id.SecondaryBatteryWarning, aud_id.Secondary, aud_id.Battery, aud_id.Warning)
        };

        public static void use(phrase_id id)
        {
            foreach (phrase p in phrases)
                if (p.id == id)
                    p.used = true;
        }
    }
}
