/*
 * Pairs an event code with a comic type and converts the pair to and from a text code made of the
 * event's number, a dot and a suffix, e.g. an event whose value is 3 with PREMATCH gives "3.pre";
 * any type other than PREMATCH or POSTMATCH gives ".nomatch". FromCode logs a warning and returns
 * the default link for any code it cannot parse.
 */
using System;

using UnityEngine;

[Serializable]
public struct ComicLink {

    public EventCode eventCode;
    public ComicType comicType;
    
    public ComicLink(EventCode _eventCode, ComicType _comicType) {
        eventCode = _eventCode;
        comicType = _comicType;
    }
    
    public String GetCode() {
        return (int)eventCode + (comicType == ComicType.PREMATCH ? ".pre" :
                comicType == ComicType.POSTMATCH ? ".post" :
                ".nomatch");
    }
    
    public static ComicLink FromCode(String code) {
        
        ComicLink comicLink = new ComicLink();
        
        //Split event code and comic type, throw error if something doesn't add up:
        String[] codeSplit = code.Split('.');
        if (codeSplit.Length != 2 || !int.TryParse(codeSplit[0], out var eCode)) {
            Debug.LogWarning("Wrong dialogue comic code '" + code + "'");
            return comicLink;
        }

        comicLink.eventCode = (EventCode)eCode;

        switch (codeSplit[1]) {
            case "pre": comicLink.comicType = ComicType.PREMATCH;    break;
            case "post": comicLink.comicType = ComicType.POSTMATCH;   break;
            case "nomatch": comicLink.comicType = ComicType.NOMATCH;   break;
            default:
                Debug.LogWarning("Wrong dialogue comic code '" + code + "'");
                // The partly filled link is dropped here, so an unknown suffix also resets the
                // event code.
                return new ComicLink();
        }

        return comicLink;
    }
    
}
