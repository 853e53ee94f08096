using UnityEngine;

/// <summary>
/// Static haptic API keyed by Pattern. The class holds no fields, so an instance carries no state
/// of its own.
/// </summary>
public class Vibration
{
    public Vibration() { }

    //	Android presets:
    public enum Pattern
    {
        //			 Name 					  Duration		ExecTime
        Sharp_Click_100,            //	0.02 s		12 ms
        /// <summary>
        /// Values are implicit and positional from 0, so Sharp_Click_100 is 0 and this one is 1.
        /// Play sends them as ints, so inserting or reordering a member shifts every later id.
        /// </summary>
        Sharp_Click_66,             //	0.02 s		12 ms
        Sharp_Click_33,             //	0.02 s		12 ms

        /// <summary>
        /// Variants come in threes ordered _100, _66, _33. Up to Transition_Bounce, each family's
        /// _100 value is therefore a multiple of 3, for example Strong_Click_100 = 3 and
        /// Transition_Bounce_100 = 60.
        /// </summary>
        Strong_Click_100,           //	0.02 s		16 ms
        Strong_Click_66,            //	0.02 s		16 ms
        Strong_Click_33,            //	0.02 s		16 ms

        Bump_100,                   //	0.02 s		12 ms
        Bump_66,                    //	0.02 s		12 ms
        Bump_33,                    //	0.02 s		12 ms

        Bounce_100,                 //	0.02 s		12 ms
        Bounce_66,                  //	0.02 s		12 ms
        Bounce_33,                  //	0.02 s		12 ms

        Double_Sharp_Click_100,     //	0.05 s		?? ms
        Double_Sharp_Click_66,      //	0.05 s		?? ms
        Double_Sharp_Click_33,      //	0.05 s		?? ms

        Double_Strong_Click_100,    //	0.05 s		?? ms
        Double_Strong_Click_66,     //	0.05 s		?? ms
        Double_Strong_Click_33,     //	0.05 s		?? ms

        Double_Bump_100,            //	0.11 s		?? ms
        Double_Bump_66,             //	0.11 s		?? ms
        Double_Bump_33,             //	0.11 s		?? ms

        Triple_Strong_Click_100,    //	0.14 s		?? ms
        Triple_Strong_Click_66,     //	0.14 s		?? ms
        Triple_Strong_Click_33,     //	0.14 s		?? ms

        Tick_100,                   //	-----s		?? ms
        Tick_66,                    //	-----s		?? ms
        Tick_33,                    //	-----s		?? ms

        Long_Buzz_100,              //	-----s		?? ms
        Long_Buzz_66,               //	-----s		?? ms
        Long_Buzz_33,               //	-----s		?? ms

        Short_Buzz_100,             //	-----s		?? ms
        Short_Buzz_66,              //	-----s		?? ms
        Short_Buzz_33,              //	-----s		?? ms

        Long_Transition_Ramp_Up_100,    //	-----s		?? ms
        Long_Transition_Ramp_Up_66,     //	-----s		?? ms
        Long_Transition_Ramp_Up_33,     //	-----s		?? ms

        Short_Transition_Ramp_Up_100,   //	-----s		?? ms
        Short_Transition_Ramp_Up_66,    //	-----s		?? ms
        Short_Transition_Ramp_Up_33,    //	-----s		?? ms

        Long_Transition_Ramp_Down_100,  //	-----s		?? ms
        Long_Transition_Ramp_Down_66,   //	-----s		?? ms
        Long_Transition_Ramp_Down_33,   //	-----s		?? ms

        Short_Transition_Ramp_Down_100, //	-----s		?? ms
        Short_Transition_Ramp_Down_66,  //	-----s		?? ms
        Short_Transition_Ramp_Down_33,  //	-----s		?? ms

        Fast_Pulse_100,             //	-----s		?? ms
        Fast_Pulse_66,              //	-----s		?? ms
        Fast_Pulse_33,              //	-----s		?? ms

        Fast_Pulsing_100,           //	-----s		?? ms		//	errors
        Fast_Pulsing_66,            //	-----s		?? ms		//	errors
        Fast_Pulsing_33,            //	-----s		?? ms		//	errors

        Slow_Pulse_100,             //	-----s		?? ms
        Slow_Pulse_66,              //	-----s		?? ms
        Slow_Pulse_33,              //	-----s		?? ms

        Slow_Pulsing_100,           //	-----s		?? ms		//	errors
        Slow_Pulsing_66,            //	-----s		?? ms		//	errors
        Slow_Pulsing_33,            //	-----s		?? ms		//	errors

        Transition_Bump_100,        //	-----s		?? ms
        Transition_Bump_66,         //	-----s		?? ms
        Transition_Bump_33,         //	-----s		?? ms

        Transition_Bounce_100,      //	-----s		?? ms
        Transition_Bounce_66,       //	-----s		?? ms
        Transition_Bounce_33,       //	-----s		?? ms

        /// <summary>
        /// Numbered groups follow without suffixes: Alert1 = 63 and Alert10 = 72. Every later id
        /// depends on each group keeping exactly ten members.
        /// </summary>
        Alert1,         // Alert Group	//	-----s		?? ms
        Alert2,         // Alert Group	//	-----s		?? ms
        Alert3,         // Alert Group	//	-----s		?? ms
        Alert4,         // Alert Group	//	-----s		?? ms
        Alert5,         // Alert Group	//	-----s		?? ms
        Alert6,         // Alert Group	//	-----s		?? ms
        Alert7,         // Alert Group	//	-----s		?? ms
        Alert8,         // Alert Group	//	-----s		?? ms
        Alert9,         // Alert Group	//	-----s		?? ms
        Alert10,         // Alert Group	//	-----s		?? ms

        /// <summary>
        /// Explosion1 = 73 through Explosion10 = 82.
        /// </summary>
        Explosion1,     // Explosion Group	//	-----s		?? ms
        Explosion2,     // Explosion Group	//	-----s		?? ms
        Explosion3,     // Explosion Group	//	-----s		?? ms
        Explosion4,     // Explosion Group	//	-----s		?? ms
        Explosion5,     // Explosion Group	//	-----s		?? ms
        Explosion6,     // Explosion Group	//	-----s		?? ms
        Explosion7,     // Explosion Group	//	-----s		?? ms
        Explosion8,     // Explosion Group	//	-----s		?? ms
        Explosion9,     // Explosion Group	//	-----s		?? ms
        Explosion10,     // Explosion Group	//	-----s		?? ms

        /// <summary>
        /// Weapon1 = 83 through Weapon10 = 92.
        /// </summary>
        Weapon1,        // Weapon Group	//	-----s		?? ms
        Weapon2,        // Weapon Group	//	-----s		?? ms
        Weapon3,        // Weapon Group	//	-----s		?? ms
        Weapon4,        // Weapon Group	//	-----s		?? ms
        Weapon5,        // Weapon Group	//	-----s		?? ms
        Weapon6,        // Weapon Group	//	-----s		?? ms
        Weapon7,        // Weapon Group	//	-----s		?? ms
        Weapon8,        // Weapon Group	//	-----s		?? ms
        Weapon9,        // Weapon Group	//	-----s		?? ms
        Weapon10,        // Weapon Group	//	-----s		?? ms

        /// <summary>
        /// Threefold suffixes resume here: Impact_Wood_100 = 93 and Impact_Rubber_33 = 101.
        /// </summary>
        Impact_Wood_100,        //	0.10 s		?? ms
        Impact_Wood_66,     //	0.10 s		?? ms
        Impact_Wood_33,     //	0.10 s		?? ms
        Impact_Metal_100,   //	0.08 s		?? ms
        Impact_Metal_66,    //	0.08 s		?? ms
        Impact_Metal_33,    //	0.08 s		?? ms
        Impact_Rubber_100,  //	0.06 s		?? ms
        Impact_Rubber_66,   //	0.06 s		?? ms
        Impact_Rubber_33,   //	0.06 s		?? ms

        /// <summary>
        /// Texture1 = 102 through Texture10 = 111.
        /// </summary>
        Texture1,       // Texture Group	//	-----s		?? ms
        Texture2,       // Texture Group	//	-----s		?? ms
        Texture3,       // Texture Group	//	-----s		?? ms
        Texture4,       // Texture Group	//	-----s		?? ms
        Texture5,       // Texture Group	//	-----s		?? ms
        Texture6,       // Texture Group	//	-----s		?? ms
        Texture7,       // Texture Group	//	-----s		?? ms
        Texture8,       // Texture Group	//	-----s		?? ms
        Texture9,       // Texture Group	//	-----s		?? ms
        Texture10,       // Texture Group	//	-----s		?? ms

        /// <summary>
        /// Engine1_100 = 112; each Engine family adds three, ending at Engine4_33.
        /// </summary>
        Engine1_100,        // Engine Group //	-----s		?? ms		//	errors
        Engine1_66,     // Engine Group //	-----s		?? ms		//	errors
        Engine1_33,     // Engine Group //	-----s		?? ms		//	errors

        Engine2_100,        // Engine Group //	-----s		?? ms		//	errors
        Engine2_66,     // Engine Group //	-----s		?? ms		//	errors
        Engine2_33,     // Engine Group //	-----s		?? ms		//	errors

        Engine3_100,        // Engine Group //	-----s		?? ms		//	errors
        Engine3_66,     // Engine Group //	-----s		?? ms		//	errors
        Engine3_33,     // Engine Group //	-----s		?? ms		//	errors

        Engine4_100,        // Engine Group //	-----s		?? ms		//	errors
        Engine4_66,     // Engine Group //	-----s		?? ms		//	errors
        /// <summary>
        /// Last member, value 123. Appending after it is the only edit that leaves every existing
        /// id unchanged.
        /// </summary>
        Engine4_33,     // Engine Group //	-----s		?? ms		//	errors

    }


    public static void Play(Pattern pattern)
    {
        // The cast sends the positional value, 0 to 123 for declared members. A Pattern made by
        // casting some other int passes through unchanged.
        Play((int)pattern);
    }

    /// <summary>
    /// Takes any int, so callers can pass ids outside the Pattern range.
    /// </summary>
    public static void Play(int id)
    {

    }

    public static void Stop()
    {

    }

    public static bool Enable { set { } get { return false; } }
}
