// A file's media type is MediaUtil's FileType.
global using MediaType = MediaData.MediaUtil.FileType;
