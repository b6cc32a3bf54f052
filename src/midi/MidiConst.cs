namespace itask.midi {
    /// <summary>
    /// Values are the MIDI note numbers of each key's tonic; 60 is middle C.
    /// </summary>
    public enum MusicMode {
        // C: C D E F G A B C
        C = 60,
        // D: D E Ｆ# G A B C# D
        D = 62,
        // E: E F# G# A B C# D# E
        E = 64,
        // F: F G A Bb C D E F
        F = 65,
        // G: G    A  B  C  D  E  F#  G
        G = 67,
        // A: A B C# D E F# G# A
        A = 69,
        // B: B C#，D#，E，#F，#G，#A，B
        B = 71
    }


    /// <summary>
    /// Semitone distances from the tonic for major-scale degrees 1–7. Z stands for score digit 0.
    /// </summary>
    public enum Octave {
        C = 0,  //1
        D = +2,  //2
        E = +4,   //3
        F = +5,  //4
        G = +7,   //5
        A = +9,  //6
        B = +11,  //7
        Z = -1  //0
    }

    public struct Note {
        public Octave iNote;
        public float iDur;
        public int line; //pianoNoteIndex
    }

}
